#region Using Statements
using UnityEngine;
#endregion

// ========================================================////

public class ScreenPLAN : ScreenCockpit {
}
