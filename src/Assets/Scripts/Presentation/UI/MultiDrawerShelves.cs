/*
 * Arranges a row of drawer shelves that slide out in the SignDeployDirection. Step1ActivateShelves
 * shows the requested shelf types and chains them, so that each active shelf is a child of the one
 * before it, one drawer button width further along. Step2PopulateShelf then retargets a shelf's
 * fixed buttons, or lays out the given generic buttons in it and resizes its background and slide
 * tween to fit. LateUpdate stretches the back shadow to reach the last active shelf, and
 * OnExtendRetractShelf keeps at most one drawer extended.
 */
using UnityEngine;


// ATTENTION: this entire shelf mechanism only works if it's child of an UIPager !!!
public class MultiDrawerShelves : MonoBehaviour
{
	public enum ShelfType 
	{
		Cargo = 1,
		Devices = 2,
		Modes = 3,
		Hook = 4,
		
		ForwardGuns = 10,
	}
	
	/// <summary>
	/// Groups one shelf's drawer, background and frame, and optional fixed buttons. A shelf with
	/// fixed buttons skips the generic-button layout in Step2PopulateShelf.
	/// </summary>
	[System.Serializable]
	public sealed class ShelfData
	{
		public ShelfType TypeShelf;
		
		public DrawerShelf Drawer;
		public Transform ContainerBack, ContainerFrame;
		
		[Space(5)]
		public ButtonGeneric[] FixedBttns;
		
		[Space(5)]
		public int DepthBttnsBack;		// the other bttns will have +10 this value
		
		
		
		public Transform Trans { get { return Drawer.transform; } }
		public Transform BttnsContainer { get { return ContainerBack.parent; } }
		public bool IsExtended { get { return Drawer.IsExtended; } }
		public bool IsRetracted { get { return Drawer.IsRetracted; } }
		public bool IsActive { get { return Drawer.gameObject.activeSelf; } }
		
		public void SetActive(bool active)
		{
			// for shelves with fixed buttons, when they are activated we must remove the target
			// or else the commands will be sent when the bttns are in 'deactivated' state
			foreach (ButtonGeneric bttn in FixedBttns) 
				bttn.BttnMessage.target = null;

			Drawer.gameObject.SetActive(active);
		}
		
		public void SetAsChildOf(Transform parent)
		{
			Drawer.transform.parent = parent;
		}
		public void SetAsChildOf(ShelfData shelf)
		{
			Drawer.transform.parent = shelf.Trans;
		}
	}

	[Space(5)]
	public ShelfData[] Shelves;
	
	[Space(5)]
	public ButtonGeneric[] GenericBttns;
	
	[Space(5)]
	public Transform BackShadow;
	
	[Space(5)]
	public float SignDeployDirection = -1;
	
	public float DrawerBttnHalfDim = 27;
	public float ContainerBackBorder = 13;
	public float ContainerFrameBorder = 3;
	
	public float GenericBttnHalfDim = 55;
	
	public float BackShadowBorder = 7;
	
	

	void LateUpdate()
	{
		if (BackShadow != null && BackShadow.gameObject.activeSelf)
		{
			Vector3 centerLastActiveShelf = Vector3.zero;  
			
			// The chain follows the Shelves array order, so the last active entry is the furthest
			// one.
			for(int ii = Shelves.Length - 1; ii >= 0; ii--) 
			{
				if (Shelves[ii].IsActive)
				{
					centerLastActiveShelf = Shelves[ii].Trans.position;
					break;
				}
			}
			
			
			centerLastActiveShelf = transform.InverseTransformPoint(centerLastActiveShelf);
			
			// Example: with sign -1 and the last shelf at local x -108, the width is 108, the
			// centre is -(108+27+27)/2 = -81, and the size is 108+14 = 122.
			float horWidthOfShelves = SignDeployDirection * centerLastActiveShelf.x;
			float center = SignDeployDirection * (horWidthOfShelves + DrawerBttnHalfDim + DrawerBttnHalfDim) * 0.5f;
			float sz = horWidthOfShelves + BackShadowBorder * 2;
			
			Useful.ChangeTransformLocalPos(BackShadow, Useful.ElemName.X, center);
			Useful.ChangeTransformLocalScale(BackShadow, Useful.ElemName.X, sz);
		}
	}


	public ShelfData FindDrawerShelf(ShelfType shelfType)
	{
		return System.Array.Find(Shelves, (sd) => { return sd.TypeShelf == shelfType; });
	}
	
	public void Step1ActivateShelves(ArrayR<ShelfType> shelvesTypes)
	{
		DeactivateAllShelves();


		// step 1 - activate and parent drawer shelves
		foreach (ShelfType shelfType in shelvesTypes) 
		{
			// Each requested type needs an entry in Shelves. Otherwise Find returns null and the
			// next line throws.
			ShelfData crtShelf = FindDrawerShelf(shelfType);
			
			crtShelf.SetActive(true);
			crtShelf.Drawer.Reset(true);
		}
		
		Transform parent = transform;
		// Shelves are chained in array order, not in the order requested, and each is offset by 2
		// * 27 = 54 from its parent.
		foreach (ShelfData crtShelf in Shelves) 
		{
			if (!crtShelf.IsActive) 
				continue;
			
			crtShelf.SetAsChildOf(parent);
			Useful.ChangeTransformLocalPos(crtShelf.Trans, Useful.ElemName.X, SignDeployDirection * DrawerBttnHalfDim * 2);
			parent = crtShelf.Trans;
		}


		if (shelvesTypes.Count > 0)
			BackShadow.gameObject.SetActive(true);
	}
	
	public void Step2PopulateShelf(ShelfType shelfType, GameObject eventReceiver, ArrayR<ButtonGeneric> buttons = null)
	{
		ShelfData crtShelf = FindDrawerShelf(shelfType);

		// For a shelf without fixed buttons, buttons must be given, because its Count is read
		// below.
		if (crtShelf.FixedBttns.Length > 0)
		{
			foreach (ButtonGeneric bttn in crtShelf.FixedBttns) 
				bttn.BttnMessage.target = eventReceiver;
		}
		else
		{
			// step 2 - parent buttons container, reset position based on total shelf length, reset button positions and depths and reset slerp push-back data
			Transform container = crtShelf.BttnsContainer; 
			
			int numBttns = buttons.Count;
			
			// Example: 3 buttons with half-size 55 and border 13 give 343. With sign -1 the
			// container sits at +(171.5 + 27) = 198.5, and the frame is 343 - 13 + 3 = 333 wide.
			float backLength = numBttns * (GenericBttnHalfDim * 2) + ContainerBackBorder;
			Useful.ChangeTransformLocalPos(container, Useful.ElemName.X, -SignDeployDirection * (backLength * 0.5f + DrawerBttnHalfDim));
			Useful.ChangeTransformLocalScale(crtShelf.ContainerBack, Useful.ElemName.X, backLength);
			Useful.ChangeTransformLocalScale(crtShelf.ContainerFrame, Useful.ElemName.X, backLength - ContainerBackBorder + ContainerFrameBorder);
			
			// The buttons are centred on the container. For 3 buttons they sit at -110, 0 and 110.
			float crtBttnPos = -(numBttns - 1) * GenericBttnHalfDim;
			
			for (int crtBttn = 0, ii = 0; crtBttn < numBttns; crtBttn++, ii+=2) 
			{
				ButtonGeneric bttn = buttons[crtBttn];
				bttn.transform.parent = container;

				Useful.ChangeTransformLocalPos(bttn.transform, Useful.ElemName.X, crtBttnPos);
				bttn.SetInteraction(eventReceiver, string.Empty, string.Empty);
				bttn.SetDepths(crtShelf.DepthBttnsBack);
				
				crtBttnPos += GenericBttnHalfDim*2;
			}
			
			
			// move retract animation
			TweenPosition backTween = crtShelf.Drawer.Tweener as TweenPosition;
			
			// The slide runs from one drawer step (-54) to that step plus the background length
			// (-397 in the example), so the whole container can extend.
			backTween.from = Useful.ChangeVector3(backTween.from, Useful.ElemName.X, SignDeployDirection * DrawerBttnHalfDim * 2);
			backTween.to = Useful.ChangeVector3(backTween.to, Useful.ElemName.X, SignDeployDirection * (DrawerBttnHalfDim * 2 + backLength));
		}
	}
	
	
	
	
	
	
	public void DeactivateAllShelves()
	{
		// The generic buttons are taken back under this object before the shelves are hidden, so
		// none stays parented under a shelf.
		foreach (ButtonGeneric bttn in GenericBttns) 
		{
			bttn.transform.parent = transform;
			bttn.SetInteraction(null, string.Empty, string.Empty); // this also deactivates the bttn
		}
		
		foreach (ShelfData crtShelf in Shelves) 
		{
			crtShelf.SetActive(false);
			crtShelf.SetAsChildOf(transform);
		}
		
		BackShadow.gameObject.SetActive(false);
	}
	
	
	
	
	
	
	
	void OnExtendRetractShelf(GameObject sender) // to allow only one extended
	{
		// The sender must be a direct child of a shelf's drawer. Otherwise nothing happens.
		ShelfData openedDrawer = System.Array.Find(Shelves, (sd) => { return sd.Trans == sender.transform.parent; });
		
		if (openedDrawer != null)
		{
			openedDrawer.Drawer.OnExtendRetract();
			
			foreach (ShelfData otherDrawer in Shelves) 
			{
				if (otherDrawer != openedDrawer && otherDrawer.IsActive) 
				{
					// Every other active shelf is given ExtendRetract(false, false) after the
					// chosen one toggles.
					otherDrawer.Drawer.ExtendRetract(false, false);
				}
			}
		}
	}
}
