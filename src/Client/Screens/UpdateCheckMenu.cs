/*
 * Version check screen. When the project config disables the update manager, it closes at once
 * with UpdateSkipped true. Otherwise it polls OnlineUpdateManager every frame: the first finished
 * but unsuccessful poll calls Execute, and a SUCCESS result closes with UpdateSkipped true.
 * Bundle-update and restart results show a message with a retry button whose handler opens an
 * update link or restarts the app. A second unsuccessful finish, or the coroutine started on
 * enable when no GUI is loaded yet, shows the network transfer GUI with only ButtonCancelM.
 */
using UnityEngine;

using System;

using App.AssetBundles;
using b;
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Persistence;

namespace Client.Screens
{
  public class UpdateCheckMenu : State
  {
	  public Button ButtonCancel;
    public Button ButtonCancelM;
	  /// <summary>
	  /// True after a successful check or when checking is disabled; false when an update is needed
	  /// or the user cancels.
	  /// </summary>
	  public Boolean UpdateSkipped;
	  public Text Text;

    /// <summary>
    /// Looked up by id each time the transfer GUI is loaded.
    /// </summary>
    private Button ButtonRetry;
    private Boolean IsLoginRequestStarted;
    private OnlineUpdateManager UpdateManage;

	  public override void OnChildClosed(ControlNode node)
    {
		  base.OnChildClosed(node);
      // Any child closing also closes this screen.
      this.Close();
	  }

	  public override void OnDisable2()
    {
      // Stopping the coroutine keeps LookForLatestVersion from running after the screen is
      // disabled.
      CoroutineRunner.Stop();
      base.OnDisable2();
	  }

	  public override void OnEnable2()
    {
		  base.OnEnable2();
      this.IsLoginRequestStarted = false;

		  if (!ConfigProject.Get< XmlProjectSectionApplication >().GsEnableUpdateManager)
      {
			  this.UpdateSkipped = true;
        this.Close();
			  return;
		  }
      
      // The command queue state stays off and the screen stays busy until CheckVersion(Action)
      // shows a GUI.
      this.UpdateCommadQueueState = false;
      this.SetBusy(true);
      this.UpdateSkipped = false;
		  this.UpdateManage = State.GetState< OnlineUpdateManager >();

		  // The first poll runs at once, in case the manager has already finished.
		  this.CheckVersion();
      CoroutineRunner.Start(this.LookForLatestVersion, 0.5);
	  }

    public override void OnUpdate2()
    {
      base.OnUpdate2();
      this.CheckVersion();
    }

    private void Retry(OnlineUpdateManager.SetOnlineModeResult result)
    {
      // For a required bundle update, mobile opens the localized UpdateUrl after replacing
      // [bundleId] and [platform]; other platforms only log. In every case the screen then closes
      // with UpdateSkipped false.
      if (result == OnlineUpdateManager.SetOnlineModeResult.MAINBUNDLEUPDATE_REQUIRED)
      {
        String url;
        switch (AppLog.GetPlatform())
        {
          case MagicPlatform.MOBILE:
            url = Localization.Get("UpdateUrl");
            url = url.Replace("[bundleId]", State.GetState< GameInfoState >().Package.ProductIdentifier);
            url = url.Replace("[platform]", Enum.GetName(typeof(MagicBuildTarget), AppLog.GetBuildTarget()));
            Application.OpenURL(url);
            break;
          case MagicPlatform.WEBPLAYER:
            AppLog.Log("StateMenuCheckVersion: MAINBUNDLEUPDATE_REQUIRED handling missing!", null);
            break;
          default:
            AppLog.Log("StateMenuCheckVersion: MAINBUNDLEUPDATE_REQUIRED handling missing!", null);
            break;
        }
        
			  this.UpdateSkipped = false;
        this.Close();
      }
      else if (result == OnlineUpdateManager.SetOnlineModeResult.RESTART_REQUIRED)
      {
        State.GetState< AppState >().StartApp();
      }
    }

	  private void CheckVersion(Action callback)
    {
      CoroutineRunner.Stop();

		  // This returns when the screen is closed, or when a GUI is already shown and no callback
		  // is given. So the delayed call does nothing after a result screen appears, while a
		  // callback always reloads the GUI.
		  if (!this.IsOpen() || (this.GetGui() != null && callback == null))
      {
        return;
      }

      this.SetGui(GuiReader.LoadGui("StateNetworkTransfer"));
      
      AppLog.Assert(this.GetGui() != null);

      this.ButtonCancelM.SetText(this.ButtonCancel.Caption);
      this.ButtonRetry = this.GetGui().GetControlById<Button>("ButtonRetry");
      this.ButtonRetry.SetText(Localization.Get("ButtonOk"));
      // Both cancel buttons share one handler, which closes with UpdateSkipped false.
      this.ButtonCancel.OnClick = this.ButtonCancelM.OnClick = delegate
        {
          this.UpdateSkipped = false;
          this.Close();
        };
		  // With a callback, Cancel and Retry are visible and ButtonCancelM is hidden; without
		  // one, only ButtonCancelM is visible.
		  this.ButtonCancel.Visible = this.ButtonRetry.Visible = callback != null;
		  this.ButtonCancelM.Visible = !this.ButtonCancel.Visible;

		  if (callback != null)
      {
			  this.ButtonRetry.OnClick = delegate { callback.Invoke(); };
      }

		  if (this.GetGui() != null)
      {
			  this.GetGui().ApplyLocalization(true);
      }

      this.SetBusy(false);
		  UpdateCommadQueueState = true;
	  }

	  private void CheckVersion()
    {
		  // There is nothing to do until a manager is held and has finished a run.
		  if (this.UpdateManage == null || !this.UpdateManage.IsStateFinished())
      {
			  return;
      }

		  if (this.UpdateManage.HasSucceeded())
      {
        OnlineUpdateManager.SetOnlineModeResult result = this.UpdateManage.GetLatestSetOnlineMode();
			  switch (result)
        {
				  case OnlineUpdateManager.SetOnlineModeResult.SUCCESS:
					  this.UpdateSkipped = true;
            this.Close();
					  break;

				  case OnlineUpdateManager.SetOnlineModeResult.MAINBUNDLEUPDATE_REQUIRED:
					  // The retry GUI is loaded first, and then the message text is set.
					  this.CheckVersion(delegate { Retry(result); });
					  
            // The key ends with the build target on mobile and the platform name elsewhere, for
            // example StateMenuCheckVersion.MAINBUNDLEUPDATE_REQUIRED followed by a dot and the
            // build target.
            String name = AppLog.GetPlatform() != MagicPlatform.MOBILE ? AppLog.GetPlatform().ToString() : AppLog.GetBuildTarget().ToString();
					  this.Text.SetText(Localization.Get("StateMenuCheckVersion." + result + "." + name));
					  break;

				  case OnlineUpdateManager.SetOnlineModeResult.RESTART_REQUIRED:
					  this.CheckVersion(delegate { Retry(result); });
					  this.Text.SetText(Localization.Get("StateMenuCheckVersion." + result + "." + AppLog.GetPlatform()));
					  break;

          default:
            AppLog.Log("StateMenuCheckVersion: UpdateManager.SetOnlineMode error");
            break;
			  }

			  // Dropping the manager makes later polls return early, so each result is handled
			  // once.
			  this.UpdateManage = null;
		  }
      else if (!this.IsLoginRequestStarted)
      {
			  // The flag makes sure Execute is called only once per enable.
			  this.UpdateManage.Execute();
        this.IsLoginRequestStarted = true;
		  }
      else
      {
        // A second unsuccessful finish drops the manager and shows the GUI without retry, with
        // ButtonCancelM labeled OK.
        this.UpdateManage = null;
        this.UpdateSkipped = false;
        this.CheckVersion(null);
        this.ButtonCancelM.SetText(Localization.Get("ButtonOk"));
        this.Text.SetText(Localization.Get("StateMenuCheckVersion.NotLatestVersionHistory"));
      }
	  }

	  /// <summary>
	  /// This delayed fallback shows the transfer GUI only if none has been loaded yet.
	  /// </summary>
	  private void LookForLatestVersion()
    {
		  this.CheckVersion(null);
	  }
  }
}
