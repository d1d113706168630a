/*
 * Draws a download-failure screen with a message line and Retry and Cancel buttons. The layout and
 * label style are built lazily, on the first GUI pass where LF is available, and are then reused.
 * Retry closes this state. Cancel cancels the OnlineUpdateManager update and then quits through
 * AppState. All three texts are German when the system language is German and English otherwise.
 */
using System;

using UnityEngine;


namespace Persistence
{
	public class DownloadFailedState : State
	{
		private UnityEngine.Texture2D mSplashTexture;
		private Rect mRetryRect;
		private GUIStyle mLabelStyle;
		private bool mSplashLoadFailed;
		private Rect mCancelRect;
		private Rect mMessageRect;

		public override void OnDrawGui()
		{
		  base.OnDrawGui();
		  // The splash lookup is tried until it fails once. The flag then stops it from being
		  // repeated on every GUI pass.
		  if (!mSplashLoadFailed && mSplashTexture == null)
		  {
		    mSplashTexture = SplashState.FindSplashTexture("SplashLoading.png");
		    mSplashLoadFailed = mSplashTexture == null;
		  }
		  // Until LF exists, the label style stays null and the three rects keep their default
		  // zero size.
		  if (global::b.AppState.Get().LF != null && mLabelStyle == null)
		  {
		    mLabelStyle = new GUIStyle(global::b.AppState.Get().LF.FindStyle("Label"));
		    mLabelStyle.alignment = TextAnchor.MiddleCenter;
		    mLabelStyle.normal.textColor = UnityEngine.Color.black;
		    // Sizes scale from a 320-pixel-high reference. At a height of 640 the scale is 2, so
		    // each button is 200x50, with Retry starting 220 px left of centre and Cancel 20 px
		    // right of it.
		    float scale = (UnityEngine.Screen.height / 320f);
		    mMessageRect = new Rect(0f * UnityEngine.Screen.width, UnityEngine.Screen.height - 50f * scale, UnityEngine.Screen.width, 25f * scale);
		    mRetryRect = new Rect(UnityEngine.Screen.width * 0.5f - 110f * scale, UnityEngine.Screen.height - 25f * scale, 100f * scale, 25f * scale);
		    mCancelRect = new Rect(UnityEngine.Screen.width * 0.5f + 10f * scale, UnityEngine.Screen.height - 25f * scale, 100f * scale, 25f * scale);
		  }
		  string label = this.GetMessageText();
		  UnityEngine.GUI.Label(mMessageRect, label, mLabelStyle);
		  if (UnityEngine.GUI.Button(mRetryRect, this.GetRetryText()))
		  {
		    // Retry only closes this screen. Nothing is restarted here.
		    this.Close();
		  }
		  if (UnityEngine.GUI.Button(mCancelRect, this.GetCancelText()))
		  {
		    // The update is cancelled before the quit.
		    State.GetState<OnlineUpdateManager>().CancelUpdate();
		    State.GetState<b.AppState>().Quit();
		  }
		}

		/// <summary>
		/// A German system language gets German text, and any other language falls back to English.
		/// The other two text helpers follow the same rule.
		/// </summary>
		private string GetCancelText()
		{
		  SystemLanguage systemLanguage = UnityEngine.Application.systemLanguage;
		  if (systemLanguage != SystemLanguage.German)
		  {
		    return "Cancel";
		  }
		  return "Abbrechen";
		}

		private string GetMessageText()
		{
		  SystemLanguage systemLanguage = UnityEngine.Application.systemLanguage;
		  if (systemLanguage != SystemLanguage.German)
		  {
		    return "Download failed";
		  }
		  return "Download fehlgeschlagen";
		}

		private string GetRetryText()
		{
		  SystemLanguage systemLanguage = UnityEngine.Application.systemLanguage;
		  if (systemLanguage != SystemLanguage.German)
		  {
		    return "Retry";
		  }
		  return "Wiederholen";
		}
	}
}
