/*
 * Main menu variant whose one-time initialization is empty and does no setup.
 */
using UnityEngine;

public sealed class MenuMainGG: MenuMain
{
	public override void OneTimeInit(UIManager manager)
	{
	}
}
