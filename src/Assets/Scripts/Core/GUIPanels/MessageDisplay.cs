/*
 * Shows a titled message that stays fully visible, then fades out over its last TimeFadeOutMessage
 * seconds and hides. messageTimer holds the remaining time. A message given 10000 s or more blocks
 * further ShowMessage calls until Clear or HideMessage runs. OneTimeInit must run first to capture
 * the background alpha.
 */
using UnityEngine;

public class MessageDisplay : MonoBehaviour
{
	private const float PersistentMessageTime=10000f;
	
	[Space(5)]
	public GameObject Container;
	public UILabel Title;
	public UILabel Msg;
	public UISprite Back;
	public UISprite Frame;
	public UISprite Shadow;
	private float defaultBackAlpha;

	public float TimeDisplayMessage=3f;
	public float TimeFadeOutMessage=1f;
	private float messageTimer;
	
	public void OneTimeInit()
	{
		defaultBackAlpha=Back.alpha;
	}
	
	public void Clear()
	{
		messageTimer=0f;
		Container.SetActive(false);
	}
	
	public void ShowMessage(string title, string msg, float time=0)
	{
		if(messageTimer>=PersistentMessageTime)
		{
			return;
		}
		if(title!=null)
		{
			Title.text=title;
		}
		else if(msg==null)
		{
			return;
		}
		else
		{
			Title.text=string.Empty;
		}
		// Null title and null message together leave the display untouched; either one alone is
		// shown with the other blanked.
		Msg.text= msg==null ? string.Empty : msg;
		messageTimer=time>0 ? time : TimeDisplayMessage;
		Container.SetActive(true);
	}
	
	public void HideMessage(bool fadeOut=false)
	{
		if(!fadeOut)
		{
			Title.text=string.Empty;
			Msg.text=string.Empty;
			messageTimer=0f;
			Container.SetActive(false);
		}
		else
		{
			// Fading out shortens the remaining time to the fade length, which also releases a
			// persistent message.
			messageTimer=TimeFadeOutMessage;
		}
	}
	
	private void Update()
	{
		if(messageTimer>=0f)
		{
			messageTimer-=Time.deltaTime;
			// Alpha stays 1 until the timer drops below the fade time, e.g. 0.5 s left of a 1 s
			// fade gives 0.5.
			float a=Mathf.InverseLerp(0f,TimeFadeOutMessage,messageTimer);
			Title.alpha=a;
			Msg.alpha=a;
			Back.alpha=Mathf.Lerp(0f,defaultBackAlpha,a);
			Frame.alpha=a;
			Shadow.alpha=a;
			if(messageTimer<=0f)
			{
				Container.SetActive(false);
			}
		}
	}
}
