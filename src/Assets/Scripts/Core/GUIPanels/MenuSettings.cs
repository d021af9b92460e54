/*
 * Loads, applies and saves the player's settings through PlayerPrefs, and keeps the settings
 * menu's sliders and checkboxes in step with them. OneTimeInit calls each option's setter in start
 * mode. The setter reads the stored value or a default, writes it back, and applies it to audio,
 * HUD, units, frame rate, terrain or shadow state. The widget is then set from the matching
 * getter. Later widget callbacks call the same setters with the new value. Slider callbacks skip
 * their first call through per-option flags, and checkbox callbacks ignore values whose magnitude
 * is below 2. The camera-flavour list is reordered by swapping neighbours and saved as an int
 * array.
 */
using UnityEngine;

public class MenuSettings : MenuBase
{
	private UIManager manager;
	private WarningsDisplay warnings;
	
	/// <summary>
	/// When true, OneTimeInit passes atStart false to every setter, so stored values are ignored
	/// and the defaults are applied and written over them.
	/// </summary>
	public bool ResetSettings=false;

	[Space(5)]
	public UISlider MasterVolumeSlider;
	public UISlider AlarmsVolumeSlider;

	[Space(5)]
	public UISlider UITransparencySlider;
	public UISlider UIHUDTransparencySlider;
	public UISprite[] UIHUDGlasses;

	public UISlider HUDTransparencySlider;
	public Material HUDMaterial;
	public UISlider HUDsColorSlider;
	public Color[] HUDColors;
	/// <summary>
	/// Upper bound for the HUD material alpha: a slider value of 1 maps to this alpha, and 0.5 maps
	/// to 0.35 with the default.
	/// </summary>
	public float HUDMaxAlpha= 0.7f;

	[Space(5)]
	public UISlider CollisionWarnTimeSlider;
	/// <summary>
	/// Seconds that a collision-warning slider value of 1 stands for; the slider and PlayerPrefs
	/// hold the time as a fraction of this.
	/// </summary>
	public float MaxColWarnTime=8f;

	[Space(5)]
	public UISlider UnitsMeasureSlider;
	public UILabel UnitsStandardLabel;
	public UILabel SpeedUnitLabel;
	public UILabel AltitudeUnitLabel;
	public UILabel DistanceUnitLabel;
	
	[Space(5)]
	public UICheckbox AutoLevelCheckbox;
	[Space(5)]
	public UICheckbox FPSLimit30Checkbox;
	public UICheckbox FPSLimit40Checkbox;
	public UICheckbox TerrainBumpCheckbox;
	public UICheckbox BlobShadowCheckbox;

	[Space(6)]
	public UIPanel CamFlavoursPanel;
	/// <summary>
	/// Menu rows for camera flavours, gathered from the panel including inactive children; their
	/// index order must match the flavour array order used by MoveCamFlavour and
	/// PopulateCamFlavours.
	/// </summary>
	private CamFlavourItem[] camFlavours;

	/// <summary>
	/// The HUD colour getter returns this instead of reading the material, because the applied
	/// colour is a palette entry picked from the slider value.
	/// </summary>
	private float hudsColorSliderVal;

	/// <summary>
	/// One flag per slider option index used by DontExecOptions; each flag is cleared by the first
	/// call for its index.
	/// </summary>
	private bool[] dontExecOptionsFirstTime=new bool[]
	{true,true,true,true,true,true,true,true,true};

	/// <summary>
	/// PlayerPrefs keys; renaming one leaves the value saved under the old key unread, and the
	/// option falls back to its default.
	/// </summary>
	private static readonly string MasterVolKey="MasterVolume";
	private static readonly string AlarmsVolKey="AlarmsVolume";
	private static readonly string ColWarnTimeKey="ColWarnTime";
	private static readonly string UnitsMeasureKey="UnitsMeasure";
	private static readonly string UITranspKey="UITransp";
	private static readonly string UIHUDTranspKey="UIHUDTransp";
	private static readonly string HUDTranspKey="HUDTransp";
	private static readonly string HUDsColorKey="HUDsColor";
	private static readonly string FPSLimitKey="FPSLimit";
	private static readonly string TerrainBumpKey="TerrainBump";
	private static readonly string ShadowsQualKey="ShadowsQual";
	private static readonly string CamFlavoursKey="CamFlavours";
	private static readonly string CamUsedLastKey="CamUsedLast";
	
	// ======================================================================
	/* 
	 * SECTION: Inherited methods
	 * */
	// ======================================================================
	public void OneTimeInit(UIManager manager)
	{
		this.manager=manager;
		warnings=manager.GamePanel.WarnDisplay;

		// In start mode each setter prefers the stored value over the default passed here.
		bool atStart= ResetSettings?false:true;
		
		// Desktop builds default to a lower volume. Each slider is then set from the applied state
		// rather than the raw argument, so it shows the stored value.
		SetMasterVolume(Useful.IsDesktopApp ? 0.2f : 0.8f,atStart);
		MasterVolumeSlider.sliderValue=GetMasterVolumeSliderVal();

		SetAlarmsVolume(0.5f,atStart);
		AlarmsVolumeSlider.sliderValue=GetAlarmsVolumeSliderVal();
		
		// The default is given as a slider fraction: 3.5 / 8 = 0.4375.
		SetCollisionWarnTime(3.5f/MaxColWarnTime,atStart);
		CollisionWarnTimeSlider.sliderValue=GetCollisionWarnTimeSliderVal();

		SetUnitsMeasure(0f,atStart);
		UnitsMeasureSlider.sliderValue=GetUnitsMeasureSliderVal();
		
		SetUITransp(1f,atStart);
		UITransparencySlider.sliderValue=GetUITranspSliderVal();

		SetUIHUDTransp(0.5f,atStart);
		UIHUDTransparencySlider.sliderValue=GetUIHUDTranspSliderVal();

		// HUD transparency must be restored before HUD colour: SetHUDTransp halves a stored
		// transparency when no colour key exists yet, and SetHUDsColor writes that key.
		SetHUDTransp(0.5f,atStart);
		HUDTransparencySlider.sliderValue=GetHUDTranspSliderVal();

		SetHUDsColor(0f,atStart);
		HUDsColorSlider.sliderValue=GetHUDsColorSliderVal();

		// Desktop defaults to no limit (-1) and other builds to 30. Only 30 and 40 have a
		// checkbox, so any other stored value leaves both unchecked.
		SetFPSLimit(Useful.IsDesktopApp?-1:30,atStart);
		if(GetFPSLimit()==30)
		{
			FPSLimit30Checkbox.isChecked=true;
		}
		else if(GetFPSLimit()==40)
		{
			FPSLimit40Checkbox.isChecked=true;
		}

		SetTerrainBump(true,atStart);
		if(GetTerrainBump())
		{
			TerrainBumpCheckbox.isChecked=true;
		}

		SetBlobShadow(true,atStart);
		if(GetBlobShadow())
		{
			BlobShadowCheckbox.isChecked=true;
		}

		camFlavours=CamFlavoursPanel.GetComponentsInChildren<CamFlavourItem>(true);
		// The stored order is merged with the flavours the camera system currently has before the
		// rows are filled.
		SetCamFlavours(manager.Cams.GetFlavours(),atStart);
		PopulateCamFlavours();
		
		// Restores the last aircraft camera flavour used, defaulting to the captain cockpit;
		// StoreOtherSettings writes it back.
		manager.GamePanel.SetStoredCamFlavour((CamPivot.Flavour)
		                                      PlayerPrefs.GetInt(CamUsedLastKey,
		                                                         (int) CamPivot.Flavour.Cockpit_Captain),
		                                      PhysTypeSystem.Aircraft);
	}
	
	public void StoreOtherSettings()
	{
		PlayerPrefs.SetInt(CamUsedLastKey,(int)manager.GamePanel.GetStoredCamFlavour(PhysTypeSystem.Aircraft));
	}

	/// <summary>
	/// No checkbox is tied to this menu, so callers receive null.
	/// </summary>
	public override UICheckbox GetMenuCheckbox()
	{
		return null;
	}
	
	/// <summary>
	/// Returns true exactly once per index, so the first change notification for each slider option
	/// is swallowed; later calls return false.
	/// </summary>
	private bool DontExecOptions(int idx)
	{
		if(dontExecOptionsFirstTime!=null && dontExecOptionsFirstTime[idx])
		{
			dontExecOptionsFirstTime[idx]=false;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Checkbox callbacks pass an int. Any value from -1 to 1 is ignored, so only magnitudes of 2
	/// or more change a setting, and the sign chooses on or off.
	/// </summary>
	private bool DontExecOptionCheck(int val)
	{
		return Mathf.Abs(val)<2;
	}
	
	// ======================================================================
	/* 
	 * SECTION: Menu Options
	 * */
	// ======================================================================
	
	// Master Volume -------------------------
	
	private void OnMasterVolumeChanged(float sliderVal)
	{
		if(DontExecOptions(0)) return;
		SetMasterVolume(sliderVal);
	}
	
	private float GetMasterVolumeSliderVal()
	{
		return Useful.SoundMasterVolume;
	}
	
	/// <summary>
	/// In start mode the stored value replaces the argument. The value is always written back, and
	/// the engine-wide volume is changed only when it differs; the return value reports whether it
	/// changed.
	/// </summary>
	private bool SetMasterVolume(float sliderVal, bool atStart=false)
	{
		if(atStart)
		{
			sliderVal=PlayerPrefs.GetFloat(MasterVolKey,sliderVal);
		}
		PlayerPrefs.SetFloat(MasterVolKey,sliderVal);
		
		if(GetMasterVolumeSliderVal()!=sliderVal)
		{
			Useful.ChangeSoundMasterVolume(sliderVal);
			return true;
		}
		return false;
	}
	
	// ----------------------------------------
	
	// Alarms Volume -------------------------
	
	private void OnAlarmsVolumeChanged(float sliderVal)
	{
		if(DontExecOptions(1)) return;
		SetAlarmsVolume(sliderVal);
	}
	
	private float GetAlarmsVolumeSliderVal()
	{
		return warnings.MasterWarningsVolume;
	}
	
	private bool SetAlarmsVolume(float sliderVal, bool atStart=false)
	{
		if(atStart)
		{
			sliderVal=PlayerPrefs.GetFloat(AlarmsVolKey,sliderVal);
		}
		PlayerPrefs.SetFloat(AlarmsVolKey,sliderVal);
		
		if(GetAlarmsVolumeSliderVal()!=sliderVal)
		{
			warnings.SetMasterWarningsVolume(sliderVal);
			return true;
		}
		return false;
	}
	
	// ----------------------------------------
	
	// Collision Warn Time -------------------
	
	private void OnCollisionWarnTimeChanged(float sliderVal)
	{
		if(DontExecOptions(2)) return;
		SetCollisionWarnTime(sliderVal);
	}
	
	/// <summary>
	/// Converts the stored seconds back to a 0..1 fraction, e.g. 4 s / 8 = 0.5.
	/// </summary>
	private float GetCollisionWarnTimeSliderVal()
	{
		return Useful.CollisionWarnTime/MaxColWarnTime;
	}
	
	private void SetCollisionWarnTime(float sliderVal, bool atStart=false)
	{
		if(atStart)
		{
			sliderVal=PlayerPrefs.GetFloat(ColWarnTimeKey,sliderVal);
		}
		PlayerPrefs.SetFloat(ColWarnTimeKey,sliderVal);
		Useful.CollisionWarnTime=sliderVal*MaxColWarnTime;
	}
	
	// ----------------------------------------
	
	// Units Measures ------------------
	
	private void OnUnitsMeasureChanged(float sliderVal)
	{
		if(DontExecOptions(4)) return;
		
		SetUnitsMeasure(sliderVal);
		
		manager.PlayClickButtonSound();
	}
	
	/// <summary>
	/// Inverse of the mapping in SetUnitsMeasure: enum values 0, 1 and 2 give slider values 0, 0.5
	/// and 1.
	/// </summary>
	private float GetUnitsMeasureSliderVal()
	{
		return ((int)Useful.UnitsMeasureStandard)*0.5f;
	}
	
	/// <summary>
	/// Public so other code can change the units; moveSlider also moves the widget, which the
	/// menu's own callback does not need.
	/// </summary>
	public void SetUnitsMeasure(float sliderVal, bool atStart=false, bool moveSlider=false)
	{
		if(atStart)
		{
			sliderVal=PlayerPrefs.GetFloat(UnitsMeasureKey,sliderVal);
		}
		
		if(moveSlider)
		{
			UnitsMeasureSlider.sliderValue=sliderVal;
		}
		
		PlayerPrefs.SetFloat(UnitsMeasureKey,sliderVal);
		
		// The slider value times two, truncated, selects the standard: 0 gives 0, 0.5 gives 1 and
		// 1 gives 2, while e.g. 0.7 also gives 1.
		Useful.UnitsMeasureStandard=(Useful.UnitsStandard)((int)(sliderVal*2));
		string speedU=Useful.GetSpeedUnitString(Useful.UnitsStandard.None);
		string altU=Useful.GetAltitudeUnitString();
		string distU=Useful.GetDistanceUnitString(false, Useful.UnitsStandard.None);
		// A standard outside these three cases leaves the labels unchanged.
		switch(Useful.UnitsMeasureStandard)
		{
			case Useful.UnitsStandard.Metric:
				UnitsStandardLabel.text="METRIC";
				SpeedUnitLabel.text=string.Format("kilometers per hour  [{0}]",speedU);
				AltitudeUnitLabel.text=string.Format("meters  [{0}]",altU);
				DistanceUnitLabel.text=string.Format("kilometers  [{0}]",distU);
				break;
			case Useful.UnitsStandard.Aviation:
				UnitsStandardLabel.text="AVIATION STANDARD";
				SpeedUnitLabel.text=string.Format("knots  [{0}]",speedU);
				AltitudeUnitLabel.text=string.Format("feet  [{0}]",altU);
				DistanceUnitLabel.text=string.Format("nautical miles  [{0}]",distU);
				break;
			case Useful.UnitsStandard.Imperial:
				UnitsStandardLabel.text="IMPERIAL";
				SpeedUnitLabel.text=string.Format("miles per hour  [{0}]",speedU);
				AltitudeUnitLabel.text=string.Format("feet  [{0}]",altU);
				DistanceUnitLabel.text=string.Format("miles  [{0}]",distU);
				break;
		}
	}

	// ----------------------------------------
	
	// UITransparency-------------------------

	private void OnUITransparencyChange(float sliderVal)
	{
		if(DontExecOptions(6)) return;
		SetUITransp(sliderVal);
	}
	
	private float GetUITranspSliderVal()
	{
		return Useful.UseGamePanel.UIAlpha;
	}
	
	private void SetUITransp(float sliderVal, bool atStart=false)
	{
		if(atStart)
		{
			// A stored UI alpha is raised to at least 0.5 on load, so a saved value below half
			// comes back as 0.5.
			sliderVal=Mathf.Max(0.5f,PlayerPrefs.GetFloat(UITranspKey,sliderVal));
		}
		PlayerPrefs.SetFloat(UITranspKey,sliderVal);
		
		Useful.UseGamePanel.UIAlpha=sliderVal;
	}
	
	// ----------------------------------------
	
	// UIHUDTransparency---------------------
	
	private void OnUIHUDTransparencyChange(float sliderVal)
	{
		if(DontExecOptions(7)) return;
		SetUIHUDTransp(sliderVal);
	}
	
	private float GetUIHUDTranspSliderVal()
	{
		// Reads only the first glass because SetUIHUDTransp gives every glass the same alpha;
		// UIHUDGlasses must not be empty.
		return UIHUDGlasses[0].color.a;
	}
	
	private void SetUIHUDTransp(float sliderVal, bool atStart=false)
	{
		if(atStart)
		{
			sliderVal=PlayerPrefs.GetFloat(UIHUDTranspKey,sliderVal);
		}
		PlayerPrefs.SetFloat(UIHUDTranspKey,sliderVal);
		for(int k=0; k<UIHUDGlasses.Length; k++)
			UIHUDGlasses[k].color=Useful.ChangeColorElements(UIHUDGlasses[k].color,
			                                                 Useful.ColorElemName.A,sliderVal);
	}
	
	// ----------------------------------------
	
	// HUDTransparency------------------------

	private void OnHUDTransparencyChange(float sliderVal)
	{
		if(DontExecOptions(3)) return;
		SetHUDTransp(sliderVal);
	}
	
	private float GetHUDTranspSliderVal()
	{
		// Divides out HUDMaxAlpha and clamps, so an alpha of 0.35 with the default 0.7 reads as
		// 0.5.
		return Mathf.Clamp01(HUDMaterial.color.a/HUDMaxAlpha);
	}
	
	private void SetHUDTransp(float sliderVal, bool atStart=false)
	{
		// Unlike the other setters, a missing key keeps the passed default. A stored value is
		// halved when no HUD colour has been saved yet, e.g. 0.8 becomes 0.4, which gives an alpha
		// of 0.28.
		if(atStart && PlayerPrefs.HasKey(HUDTranspKey))
		{
			sliderVal=PlayerPrefs.GetFloat(HUDTranspKey);
			if(!PlayerPrefs.HasKey(HUDsColorKey)) sliderVal*=0.5f;
		}
		PlayerPrefs.SetFloat(HUDTranspKey,sliderVal);
		
		HUDMaterial.color=Useful.ChangeColorElements(HUDMaterial.color,Useful.ColorElemName.A,
		                                             sliderVal*HUDMaxAlpha);
	}
	
	// ----------------------------------------
	
	// HUDsColor-----------------------------
	
	private void OnHUDsColorChange(float sliderVal)
	{
		if(DontExecOptions(8)) return;
		SetHUDsColor(sliderVal);
		manager.PlayClickButtonSound();
	}
	
	private float GetHUDsColorSliderVal()
	{
		return hudsColorSliderVal;
	}
	
	private void SetHUDsColor(float sliderVal, bool atStart=false)
	{
		if(atStart)
		{
			sliderVal=PlayerPrefs.GetFloat(HUDsColorKey,sliderVal);
		}
		PlayerPrefs.SetFloat(HUDsColorKey,sliderVal);
		hudsColorSliderVal=sliderVal;
		
		// The 0..1 slider value times four, truncated, picks a palette entry: 0.3 gives 1, 0.5
		// gives 2 and 1 gives 4, so HUDColors needs five entries for the full range.
		int colorArrayIdx=(int)(sliderVal*4);
		Color c=HUDColors[colorArrayIdx];
		
		// Only RGB is replaced, so the alpha set by the transparency setters stays on the material
		// and on the glasses.
		HUDMaterial.color=Useful.ChangeColorElements(HUDMaterial.color,
		                                             Useful.ColorElemName.RGB,c.r,c.g,c.b);

		for(int k=0; k<UIHUDGlasses.Length; k++)
			UIHUDGlasses[k].color=Useful.ChangeColorElements(UIHUDGlasses[k].color,
			                                                 Useful.ColorElemName.RGB,c.r,c.g,c.b);
	}
	
	// ----------------------------------------

	// FPS limit-------------------------------
	
	private void OnFPSLimit30Checked(int val)
	{
		if(DontExecOptionCheck(val)) return;
		// Unchecking either box removes the limit (-1), whichever limit was active.
		SetFPSLimit(val>0 ? 30 : -1);
		manager.PlayClickButtonSound();
	}
	
	private void OnFPSLimit40Checked(int val)
	{
		if(DontExecOptionCheck(val)) return;
		SetFPSLimit(val>0 ? 40 : -1);
		manager.PlayClickButtonSound();
	}
	
	private int GetFPSLimit()
	{
		return Application.targetFrameRate;
	}
	
	private void SetFPSLimit(int val,bool atStart=false)
	{
		if(atStart)
		{
			// In start mode a stored zero or negative limit is normalised to -1, the value the
			// unchecked boxes also use.
			val=PlayerPrefs.GetInt(FPSLimitKey,val);
			if(val<=0) val=-1;
		}
		Application.targetFrameRate=val;
		PlayerPrefs.SetInt(FPSLimitKey,val);
	}
	
	// ----------------------------------------

	// Terrain Bump ---------------------------
	
	private void OnTerrainBumpChecked(int val)
	{
		if(DontExecOptionCheck(val)) return;
		SetTerrainBump(val>0);
		manager.PlayClickButtonSound();
	}
	
	private bool GetTerrainBump()
	{
		return Useful.TerrainBump;
	}
	
	private void SetTerrainBump(bool val,bool atStart=false)
	{
		if(atStart)
		{
			val=PlayerPrefs.GetInt(TerrainBumpKey,val?1:0)>0;
		}
		Useful.TerrainBump=val;
		// The choice is applied to the island materials right away as well as stored.
		Useful.UseWorldContainer.SetIslandsMaterialsQuality(val,3);
		PlayerPrefs.SetInt(TerrainBumpKey,val?1:0);
	}
	
	// ----------------------------------------

	// Blobbed shadows ------------------------
	
	private void OnBlobShadowChecked(int val)
	{
		if(DontExecOptionCheck(val)) return;
		SetBlobShadow(val>0);
		manager.PlayClickButtonSound();
	}
	
	private bool GetBlobShadow()
	{
		return Useful.BlobSahdows;
	}
	
	private void SetBlobShadow(bool val,bool atStart=false)
	{
		if(atStart)
		{
			// Stored as a float of 0 or 1 under the shadows key and read back against a 0.5
			// threshold.
			val=PlayerPrefs.GetFloat(ShadowsQualKey,val?1:0)>0.5f;
		}
		Useful.BlobSahdows=val;
		PlayerPrefs.SetFloat(ShadowsQualKey,val?1:0);
	}
	
	// ----------------------------------------

	// Cam flavours picking -------------------
	
	private void OnCamFlavourMoveUp(GameObject buttonSender)
	{
		MoveCamFlavour(buttonSender,true);
	}
	
	private void OnCamFlavourMoveDown(GameObject buttonSender)
	{
		MoveCamFlavour(buttonSender,false);
	}

	private void MoveCamFlavour(GameObject buttonSender,bool up)
	{
		// The move buttons are children of a flavour row, so the row is the sender's parent; the
		// row's index in camFlavours is used as the flavour's index.
		Transform flavourT=buttonSender.transform.parent;
		
		int idxFound=System.Array.FindIndex(camFlavours,(CamFlavourItem cfi)=>
		                                    {
												return cfi.transform==flavourT;
											});
		int[] flavours=manager.Cams.GetFlavours();

		int finalIdx, toAdd;
		if(up)
		{
			finalIdx=0;
			toAdd=-1;
		}
		else
		{
			// Moving down is refused for the first row when only one flavour is active.
			if(idxFound==0 && manager.Cams.NumActiveFlavours==1)
			{
				return;
			}
			finalIdx=flavours.Length-1;
			toAdd=1;
		}
		
		// Moving up from index 0, or down from the last index, does nothing.
		if(idxFound==finalIdx)
		{
			return;
		}
		
		// Swaps the flavour with its neighbour, e.g. moving B up in [A, B, C] gives [B, A, C]; the
		// row at the new index is then marked as moved.
		int flavourTmp=flavours[idxFound];
		flavours[idxFound]=flavours[idxFound+toAdd];
		flavours[idxFound+toAdd]=flavourTmp;

		SetCamFlavours(flavours);
		
		PopulateCamFlavours(idxFound+toAdd);
		
		manager.PlayClickButtonSound();
	}
	
	private void PopulateCamFlavours(int idxMovedTo=-1)
	{
		// Rows at and after the first Invalid entry are flagged pastInvalid, so Invalid acts as a
		// divider between the flavours before it and the rest.
		CamPivot.Flavour[] camFlavs=manager.Cams.CamFlavours;
		bool pastInvalid=false;
		for(int k=0; k<camFlavs.Length; k++)
		{
			if(camFlavs[k]==CamPivot.Flavour.Invalid)
			{
				pastInvalid=true;
			}
			camFlavours[k].SetFlavour(manager,camFlavs[k],pastInvalid,k==idxMovedTo);
		}
	}
	
	private void SetCamFlavours(int[] vals,bool atStart=false)
	{
		if(atStart)
		{
			// Merges the stored order with vals. The first stored Invalid is kept and later ones
			// are dropped, stored values missing from vals are removed, and vals entries not yet
			// stored are appended. E.g. stored [C, Invalid, X, Invalid] with vals [A, B, C,
			// Invalid] gives [C, Invalid, A, B].
			ArrayR<int> stords=new ArrayR<int>(PlayerPrefsX.GetIntArray(CamFlavoursKey),2);
			
			bool foundInvld=false;
			for(int k=0; k<stords.Count; k++)
			{
				if(stords[k]==(int)CamPivot.Flavour.Invalid)
				{
					if(foundInvld)
					{
						stords.RemAt(k);
						k--;
					}
					else
					{
						foundInvld=true;
					}
					continue;
				}
				if(System.Array.FindIndex(vals,(int val)=>
				                          {
											return val==stords[k];
										  })<0)
				{
					stords.RemAt(k);
					k--;
				}
			}
			
			foreach(int a in vals)
			{
				if(stords.FindByValue(a)<0)
				{
					stords.Add(a);
				}
			}
			vals=stords.GetData(true);
		}
		
		// The merged order is applied and then saved.
		manager.Cams.SetFlavours(vals,atStart);
		
		PlayerPrefsX.SetIntArray(CamFlavoursKey,vals);
	}
	
	// ----------------------------------------
}
