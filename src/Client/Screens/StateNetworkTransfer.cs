/*
 * Runs a batch of server commands while this state is active, and shows a modal dialog when
 * something fails. Commands and login or registration requests are queued while the state is
 * closed. On activation, CleanupIfActivated either runs the pending bypass action to open a new
 * LoginCredentials transfer, or hands the batch to the existing transfer. If the connection is
 * gone, it first parks the batch in mOldParallelCommands and logs in again. OnCommandCompleted
 * counts replies for queued commands and cleans up once all have arrived. OnEvent reacts to
 * connection events and puts the parked batch back after a successful relogin.
 */
using System;

using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using b;
using GameServer;
using Network;
using Protocols;

namespace Client.Screens
{
  public class StateNetworkTransfer : State
  {
    /// <summary>
    /// Batch parked during an automatic relogin. It is reinstated on ConnectionOpenedEvent or by
    /// Cleanup, so queued commands outlive the relogin.
    /// </summary>
    private RequestBatch mOldParallelCommands;
    /// <summary>
    /// Number of queued commands whose completion has arrived since the last activation, compared
    /// against the batch size to detect the end.
    /// </summary>
    private int mParallelReceivedCount;
    /// <summary>
    /// While true, the next AddCommandInternal throws away the current batch and starts a new one.
    /// It is reset to true on disable and cleared once something is queued.
    /// </summary>
    private bool mDontSetBusy = true;

    /// <summary>
    /// Deferred action that opens a fresh transfer (login, register or offline start). It is run by
    /// CleanupIfActivated and dropped on disable or after relogin.
    /// </summary>
    private Action mBypassAction;
    public string CustomErrorText;
    public Button ButtonCancel;
    public Button ButtonCancelM;
    public Button ButtonRetry;
    public bool IsWaitingForReconnect;
    public Text Text;
    public Canvas Canvas;

    private RequestBatch mCommands;
    public RequestBatch GetCommands() { return mCommands; }
    private void SetCommands(RequestBatch value) { mCommands = value; }

    private bool mIsFinished;
    public bool GetIsFinished() { return mIsFinished; }
    private void SetIsFinished(bool value) { mIsFinished = value; }

    private bool mIsDone;
    public bool GetIsDone() { return mIsDone; }
    private void SetIsDone(bool value) { mIsDone = value; }

    /// <summary>
    /// Current connection. Every start path destroys the previous instance before creating a new
    /// one.
    /// </summary>
    private LoginCredentials mTransfer;
    public LoginCredentials GetTransfer() { return mTransfer; }
    private void SetTransfer(LoginCredentials value) { mTransfer = value; }

    public override void Awake()
    {
      base.Awake();
      SetCommands(new RequestBatch());

      mOldParallelCommands = null;
    }

    /// <summary>
    /// Resets per-activation bookkeeping so the next activation starts with a fresh batch and no
    /// pending bypass action.
    /// </summary>
    public override void OnDisable2()
    {
      base.OnDisable2();

      mBypassAction = null;

      mParallelReceivedCount = 0;
      mDontSetBusy = true;
      IsWaitingForReconnect = false;
      CustomErrorText = string.Empty;
    }

    public override void OnEnable2()
    {
      base.OnEnable2();

      IsModal = false;
      SetIsFinished(false);
      // Starts busy with no dialog; the dialog only appears through ShowDialog, which clears busy
      // and makes the state modal.
      SetBusy(true);

      CoroutineRunner.Start(ShowDialog, 1d);
      // Must run after the flags above are reset, because it may call Cleanup immediately when
      // there is nothing to send.
      CleanupIfActivated();
    }

    public override void OnEvent(object evt, ref bool consumed)
    {
      base.OnEvent(evt, ref consumed);

      // While waiting for a reconnect, any failure ends the state at once with no dialog. Only
      // non-error events tear down the transfer and mark the profile offline.
      if (IsWaitingForReconnect)
      {
        if (evt is ConnectionFailedEvent ||
           evt is DisconnectedEvent ||
           evt is ResetEvent ||
           evt is ErrorEvent)
        {
          if (!(evt is ErrorEvent))
          {
            GetTransfer().Destroy();
            SetTransfer(null);
            State.GetState<ProfileController>().Config().IsOnline = false;
          }

          SetIsDone(true);
          Cleanup();
          return;
        }
      }

      // An empty batch with an opened connection means a login transfer connected. If commands
      // were parked for relogin, they are reinstated and CleanupIfActivated runs again; this time
      // mBypassAction is null, so the batch goes to the now-active transfer.
      if (GetCommands().CountCommands() == 0 && evt is ConnectionOpenedEvent)
      {
        if (mOldParallelCommands != null && mOldParallelCommands.CountCommands() > 0)
        {
          AppLog.Log(LogCat.NETWORK, "StateNetworkTransfer: relogin successfull");
          SetCommands(mOldParallelCommands);
          mOldParallelCommands = null;
          mBypassAction = null;

          mParallelReceivedCount = 0;
          CleanupIfActivated();
        }
        else
        {
          Cleanup();
        }
      }
      else if (evt is ConnectionFailedEvent)
      {
        State.GetState<ProfileController>().Config().IsOnline = false;
        SetIsDone(true);

        ShowDialog();
        // The message key is the Text control's I18N id plus a per-cause suffix, and the single
        // button becomes an OK button.
        Text.SetText(Localization.Get(Text.GetI18NId() + ".ConnectFailed"));
        ButtonCancelM.SetText(Localization.Get("ButtonOk"));
      }
      else if (evt is DisconnectedEvent)
      {
        State.GetState<ProfileController>().Config().IsOnline = false;
        SetIsDone(true);

        ShowDialog();
        Text.SetText(Localization.Get(Text.GetI18NId() + ".ConnectionClosed"));
        ButtonCancelM.SetText(Localization.Get("ButtonOk"));
      }
      else if (evt is ResetEvent)
      {
        State.GetState<ProfileController>().Config().IsOnline = false;
        SetIsDone(true);

        ShowDialog();
        Text.SetText(Localization.Get(Text.GetI18NId() + ".ConnectionError"));
        // With retry enabled, the single button is replaced by the Cancel and Retry pair, and the
        // Cancel caption is left unchanged.
        if (GetTransfer().IsRetryEnabled)
        {
          ButtonCancelM.Visible = false;
          ButtonCancel.Visible = ButtonRetry.Visible = true;
        }
      }
      else if (evt is ErrorEvent)
      {
        SetIsDone(true);

        ShowDialog();
        Text.SetText(((ErrorEvent)evt).message);
        ButtonCancelM.SetText(Localization.Get("ButtonOk"));
      }
    }

    /// <summary>
    /// Back is always consumed. It cancels only when a cancel button is present, active and
    /// visible, so it does nothing while the state is busy and no dialog is shown.
    /// </summary>
    public override void OnBackPressed(ref bool consumed)
    {
      consumed = true;
      if (((ButtonCancel != null && ButtonCancel.IsActive && ButtonCancel.Visible)) ||
         ((ButtonCancelM != null && ButtonCancelM.IsActive && ButtonCancelM.Visible)))
      {
        OnCancel();
      }
    }

    public override void OnCommandCompleted(object inCommand)
    {
      Command cmd = (Command)inCommand;
      // Matches by reference against the current batch. Completions for commands outside the batch
      // still reach the base class but are not counted.
      for (int i = 0; i < GetCommands().CountCommands(); i++)
      {
        if (GetCommands().GetAt(i) == cmd)
        {
          mParallelReceivedCount++;

          if (cmd.HasError())
          {
            ShowDialog();
            SetIsDone(true);
            Text.SetText(cmd.GetErrorText());
            ButtonCancelM.SetText(Localization.Get("ButtonOk"));
          }
          else if (cmd is DigaStatsCommand)
          {
            State.GetState<AdTextureCache>().Reload();
          }

          break;
        }
      }

      // Ends only if no error marked the state done. Example: with 3 queued commands, the third
      // matching completion makes the count 3 and triggers Cleanup.
      if (!GetIsDone() && GetCommands().CountCommands() > 0)
      {
        if (GetCommands().CountCommands() == mParallelReceivedCount)
        {
          Cleanup();
        }
      }

      base.OnCommandCompleted(inCommand);
    }

    #region action registration

    /// <summary>
    /// Warns when the state is open but still queues the command.
    /// </summary>
    public void AddCommand(Command inCommand)
    {
      if (IsOpen())
      {
        AppLog.Warning("StateNetworkTransfer.AddCommand: don't add commands, if the state is active!");
      }

      AddCommandInternal(inCommand);
    }
    
    public void AddSocialLogin(string socialId)
    {
      AddCommandLogin(socialId, false);
    }

    public void AddCredentialsLogin(string nickname, string password)
    {
      AddCommandLogin(nickname, password, false);
    }

    /// <summary>
    /// Registration replaces any pending batch and runs over a fresh transfer started by
    /// StartTransfer. Setting mDontSetBusy false makes later AddCommand calls append to this batch
    /// instead of replacing it.
    /// </summary>
    public void AddRegisterCommand(RegisterData data)
    {
      if (IsOpen())
      {
        AppLog.Warning("StateNetworkTransfer.AddCommandRegister: don't add commands, if the state is active!");
      }

      if (GetCommands().CountCommands() > 0)
      {
        // The warning is only logged when the pending commands were queued explicitly, not when
        // they are leftovers from a previous activation.
        if (!mDontSetBusy)
        {
          AppLog.Warning("StateNetworkTransfer.SetActionRegister: pending client commands detected -> clearing");
        }

        SetCommands(new RequestBatch());
        mOldParallelCommands = null;
      }

      mBypassAction = delegate
      {
        StartTransfer();
      };

      GetCommands().Add(new RegisterRequest(State.GetState<StateNetworkTransfer>(), data));

      mDontSetBusy = false;
    }

    //Offline-Commands
    public void AddOfflineCommand(Command inCommand)
    {
      if (IsOpen())
      {
        AppLog.Warning("StateNetworkTransfer.AddOfflineCommand: don't add commands, if the state is active!");
      }

      // Same as AddCommand, but the commands are sent over a newly started transfer instead of the
      // existing one.
      mBypassAction = delegate
      {
        StartTransfer();
      };

      AddCommandInternal(inCommand);
    }

    /// <summary>
    /// Returns the first queued command of the requested type, or null if there is none.
    /// </summary>
    public TCommand GetCommand<TCommand>() where TCommand : Command
    {
      for (int i = 0; i < GetCommands().CountCommands(); i++)
      {
        if (GetCommands().GetAt(i) is TCommand)
        {
          return GetCommands().GetAt(i) as TCommand;
        }
      }

      return null;
    }

    public bool IsCommandQueueEmpty()
    {
      return GetCommands().CountCommands() == 0;
    }

    public bool HasRegisterCommand()
    {
      return GetCommand<RegisterRequest>() != null;
    }

    #endregion


    /// <summary>
    /// Social-token login: player name and password are left null and the token carries the
    /// identity. The call passes true to Start, unlike StartTransfer.
    /// </summary>
    private void TransferData(string socialId)
    {
      if (GetTransfer() != null)
      {
        GetTransfer().Destroy();
        SetTransfer(null);
      }
      EditionSettings settings = State.GetState<EditionSettings>();
      SetTransfer(new LoginCredentials(new HttpConnection(this), settings.GetGameServerUrl(), 0));
      XmlUserConfig config = State.GetState<UserConfigState>().Config();
      GetTransfer().LoginPlayer = null;
      GetTransfer().LoginPassword = null;
      GetTransfer().LoginToken = socialId;

      GetTransfer().Language = config.Language;
      GetTransfer().Country = AppLog.GetCountry();
      GetTransfer().HardwareIdentifier = PlatformInfo.GetDeviceIdentifier();

      GetTransfer().EditionId = settings.Edition.Id;
      GetTransfer().SettingsKey = settings.GetSettingsKey();
      GetTransfer().ContentIdentifier = string.Empty;

      GetTransfer().Username = string.Empty;

      GetTransfer().Start(true);
    }

    /// <summary>
    /// Same setup as the social overload, but logs in with a nickname and password and leaves the
    /// token null.
    /// </summary>
    private void TransferData(string name, string password)
    {
      if (GetTransfer() != null)
      {
        GetTransfer().Destroy();
        SetTransfer(null);
      }
      EditionSettings settings = State.GetState<EditionSettings>();
      SetTransfer(new LoginCredentials(new HttpConnection(this), settings.GetGameServerUrl(), 0));
      XmlUserConfig config = State.GetState<UserConfigState>().Config();
      GetTransfer().LoginPlayer = name;
      GetTransfer().LoginPassword = password;
      GetTransfer().LoginToken = null;

      GetTransfer().Language = config.Language;
      GetTransfer().Country = AppLog.GetCountry();
      GetTransfer().HardwareIdentifier = PlatformInfo.GetDeviceIdentifier();

      GetTransfer().EditionId = settings.Edition.Id;
      GetTransfer().SettingsKey = settings.GetSettingsKey();
      GetTransfer().ContentIdentifier = string.Empty;

      GetTransfer().Username = string.Empty;

      GetTransfer().Start(true);
    }

    private void StartTransfer()
    {
      if (GetTransfer() != null)
      {
        GetTransfer().Destroy();
        SetTransfer(null);
      }
      EditionSettings settings = State.GetState<EditionSettings>();
      SetTransfer(new LoginCredentials(new HttpConnection(this), settings.GetGameServerUrl(), 0));
      GetTransfer().Start(false);
    }

    /// <summary>
    /// Null commands are ignored. Each command gets this state as its connection so its completion
    /// reaches OnCommandCompleted.
    /// </summary>
    private void AddCommandInternal(Command cmd)
    {
      if (cmd != null)
      {
        cmd.Connection = this;

        if (mDontSetBusy)
        {
          SetCommands(new RequestBatch());
          mOldParallelCommands = null;
          mDontSetBusy = false;
        }

        GetCommands().Add(cmd);
      }
    }

    /// <summary>
    /// The login flag is true only for the automatic relogin from CleanupIfActivated. It suppresses
    /// the warning because the state is open at that point. The transfer itself starts later, when
    /// mBypassAction is invoked.
    /// </summary>
    private void AddCommandLogin(string nickname, string password, bool login)
    {
      if (!login)
      if (IsOpen())
      {
        AppLog.Warning("StateNetworkTransfer.AddCommandLogin: don't add commands, if the state is active!");
      }

      // Any pending batch is dropped. In the relogin path the batch was just swapped to an empty
      // one, so nothing is lost here.
      if (GetCommands().CountCommands() > 0)
      {
        if (!mDontSetBusy)
        {
          mDontSetBusy = false;
          AppLog.Warning("StateNetworkTransfer.AddCommandLogin: pending client commands detected -> clearing");
        }

        SetCommands(new RequestBatch());
        mOldParallelCommands = null;
      }

      mBypassAction = delegate
      {
        TransferData(nickname, password);
      };
    }

    private void AddCommandLogin(string socialId, bool login)
    {
      if (!login)
      if (IsOpen())
      {
        AppLog.Warning("StateNetworkTransfer.AddCommandLogin: don't add commands, if the state is active!");
      }

      if (GetCommands().CountCommands() > 0)
      {
        if (!mDontSetBusy)
        {
          mDontSetBusy = false;
          AppLog.Warning("StateNetworkTransfer.AddCommandLogin: pending client commands detected -> clearing");
        }

        SetCommands(new RequestBatch());
        mOldParallelCommands = null;
      }

      mBypassAction = delegate
      {
        TransferData(socialId);
      };
    }

    /// <summary>
    /// Tears down the connection and marks the state both done and finished before releasing it.
    /// </summary>
    void OnCancel()
    {
      if (GetTransfer() != null)
      {
        GetTransfer().Destroy();
        SetTransfer(null);
      }
      SetIsDone(true);
      SetIsFinished(true);
      Cleanup();
    }

    /// <summary>
    /// Retry handler: restores the single-button layout. It only retries when a transfer exists and
    /// commands are queued, restoring the custom or default busy text.
    /// </summary>
    void CheckBusySet()
    {
      ButtonCancelM.Visible = true;
      ButtonCancel.Visible = ButtonRetry.Visible = false;
      if (GetTransfer() != null && GetCommands().CountCommands() > 0)
      {
        Text.SetText(!string.IsNullOrEmpty(CustomErrorText) ? CustomErrorText : Localization.Get(Text.GetI18NId()));
        SetIsDone(false);

        GetTransfer().Retry();
      }
    }

    private void Cleanup()
    {
      // Puts parked commands back so a failed or cancelled relogin does not lose them.
      if (mOldParallelCommands != null)
      {
        SetCommands(mOldParallelCommands);
        mOldParallelCommands = null;
      }

      // Stopping the runner also cancels a ShowDialog still scheduled from OnEnable2.
      CoroutineRunner.Stop();
      ReleaseModal();
    }

    void CleanupIfActivated()
    {
      SetIsDone(false);

      // Nothing to do: release immediately.
      if (mBypassAction == null && GetCommands().CountCommands() == 0)
      {
        Cleanup();
        return;
      }
      else if (mBypassAction == null && GetCommands().CountCommands() > 0)
      {
        // There is no live connection for the queued commands, so a non-default profile logs in
        // again with its stored identity first.
        if (GetTransfer() == null || !GetTransfer().IsActive())
        {
          XmlProfile xmlProfile = State.GetState<ProfileController>().Config();

          if (!xmlProfile.IsDefaultProfile)
          {
            AppLog.Log(LogCat.NETWORK, "StateNetworkTransfer: relogin necessary");

            mOldParallelCommands = GetCommands();
            SetCommands(new RequestBatch());
            // A SocialNetworkType of -1 selects nickname and password login; any other value logs
            // in with the social id.
            if (xmlProfile.Player.SocialNetworkType == -1)
            {
              AddCommandLogin(xmlProfile.Player.Nickname, xmlProfile.Player.Password, true);
            }
            else
            {
              AddCommandLogin(xmlProfile.Player.SocialId, true);
            }
          }
        }
      }

      if (mBypassAction != null)
      {
        mBypassAction.Invoke();
      }

      mParallelReceivedCount = 0;

      // Gives the batch to the transfer when one exists and has work, including a transfer just
      // opened by the bypass action.
      if (GetTransfer() != null && GetCommands().CountCommands() > 0)
      {
        GetTransfer().Commands = GetCommands();
      }
    }

    private void ShowDialog()
    {
      // Shows the dialog only while the state is open and loads the GUI at most once, so repeated
      // failures reuse it.
      if (!IsOpen() || GetGui() != null)
      {
        return;
      }

      SetGui((ConsoleState)GuiReader.LoadGui("StateNetworkTransfer"));
      if (GetGui() != null)
      {
        GetGui().Refresh();
      }

      ButtonCancel.OnClick = ButtonCancelM.OnClick = OnCancelPressed;
      ButtonRetry.OnClick = OnRetryPressed;
      ButtonCancel.Visible = ButtonRetry.Visible = false;

      // By default the single button carries the Cancel caption; failure handlers may overwrite it
      // with OK.
      ButtonCancelM.SetText(ButtonCancel.Caption);

      if (!string.IsNullOrEmpty(CustomErrorText))
        Text.SetText(CustomErrorText);

      SetBusy(false);
      IsModal = true;
    }

    private void OnCancelPressed(Button button)
    {
      OnCancel();
    }

    private void OnRetryPressed(Button button)
    {
      CheckBusySet();
    }
  }
}
