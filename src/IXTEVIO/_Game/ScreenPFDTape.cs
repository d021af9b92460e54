/*
 * Adds a horizontal heading tape to the flight display. Its labels show the heading in tens of
 * degrees, wrapped into 00–35.
 */
#region Using Statements
using UnityEngine;
#endregion

// ========================================================////

public class ScreenPFDTape : ScreenPFD {
	public float HeadingTapeMaxMoveIntervals = 1f;
	public int HeadingTapeValPerInterval	 = 1;

	[Space(5)]
	public UILabel HeadingTape;
	public UILabel[] HeadingValLabels;

	private float maxValHeadingTape;
	private float factorHeadingTape;

	#region Unity Lifecycle
	// ---

	public override void ExplicitInit(PhysSystem physSystem) {
		base.ExplicitInit(physSystem);

		maxValHeadingTape		= HeadingTapeValPerInterval * HeadingTapeMaxMoveIntervals;
		// A full cycle moves the tape by localScale.y × 2 × intervals − 1, divided by the cycle
		// length.
		factorHeadingTape		= (HeadingTape.transform.localScale.y * 2f * HeadingTapeMaxMoveIntervals - 1f) / maxValHeadingTape;
	}
	#endregion

	protected override void UpdateHeadingDisplay() {
		// Example with the defaults and five labels: a heading of 355 gives 35.5. The remainder
		// 0.5 shifts the tape, the base is 35, and the labels read 33, 34, 35, 00, 01.
		float crtVal		= physSystem.Heading / 10f;		// Displayed values should always be a multiple of 10
		float remainder		= crtVal % maxValHeadingTape;
		float tapeAngV		= remainder * factorHeadingTape;

		Useful.ChangeTransformLocalPos(HeadingTape.transform.parent, Useful.ElemName.X, -tapeAngV);

		int curLabelValue	= (int) (crtVal - remainder);
		int i				= 0;
		int l				= HeadingValLabels.Length;
		int curIdx			= l / 2;

		for (; i < l; i++) {
			int labelValue	= curLabelValue + (i - curIdx) * HeadingTapeValPerInterval;

			if (labelValue < 0) {
				labelValue	+= 36;
			} else if (labelValue >= 36) {
				labelValue	-= 36;	
			}

			HeadingValLabels[i].text = labelValue.ToString("00");
		}
	}

}
