/*
 * Login screen with two paths: an interactive login from the typed nickname and password, or a
 * controlled login when SetCredentials or SetSocialLogin preset values before enabling. Both paths
 * give the request to the StateNetworkTransfer state and add it as a child, and OnChildClosed
 * handles the result in two rounds. With an empty command queue and GetIsDone false, the local
 * profile is selected or created, settings uploads and/or a property fetch are queued, and the
 * transfer is added again. When it closes with a non-empty queue holding a GetPropertiesCommand,
 * the fetched data is merged, and the profile is marked online and saved before the screen closes
 * or moves to registration.
 */
using UnityEngine;

using System;

using b;
using GameServer;
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common.Profile;
using Protocols;

namespace Client.Screens
{
  public class LoginMenu : State
  {
    public Button ButtonBack;
    public Button ButtonNext;
    /// <summary>
    /// This button is marked for MOBILE only and can be null, so OnEnable2 checks it before use.
    /// </summary>
    [PlatformAttribute(new MagicPlatform[] { MagicPlatform.MOBILE })]
    public Button ButtonPassword;
    public TextInput TextInputNickname;
    public TextInput TextInputPassword;

    /// <summary>
    /// These hold the preset login. OnDisable2 clears them, so a controlled login only happens on
    /// the enable that follows a call to SetCredentials or SetSocialLogin.
    /// </summary>
    private String Password;
    private String SocialId;
    private String Username;

    public override void OnChildClosed(ControlNode node)
    {
      base.OnChildClosed(node);
      // Children other than the network transfer need nothing beyond the base handling.
      StateNetworkTransfer childState = node as StateNetworkTransfer;
      if (childState == null)
      {
        return;
      }

      // An empty queue means the login request finished with no follow-up commands pending.
      if (childState.IsCommandQueueEmpty())
      {
        if (!childState.GetIsDone())
        {
          LoginCredentials onlineController = State.GetState< StateNetworkTransfer >().GetTransfer();
          // A non-empty SocialId from the transfer selects or adds a Facebook social profile;
          // otherwise the profile is chosen by nickname and password.
          XmlProfile profile = !String.IsNullOrEmpty(onlineController.SocialId) ? State.GetState< ProfileController >().SelectOrAddSocialProfile(onlineController.Nickname, onlineController.SocialId, SocialNetworkType.FACEBOOK) : State.GetState< ProfileController >().SelectOrAddProfile(onlineController.Nickname, onlineController.Password);

          // upload profile settings that are not saved online yet
          if (!profile.IsDefaultProfile)
          {
            // Only settings not yet stored online are uploaded, and only for a non-default
            // profile.
            if (profile.Controls.OnlineSaved == false)
            {
              childState.AddCommand(new SetPropertyRequest(Property.CONTROLS, profile.Controls.ToString()));
            }

            if (profile.Settings.OnlineSaved == false)
            {
              childState.AddCommand(new SetPropertyRequest(Property.APPEARANCE, profile.Settings.ToString()));
            }
          }

          // The fetch is skipped only when a non-default profile has both controls and settings
          // unsaved. For example, with controls unsaved and settings saved, a CONTROLS upload is
          // queued first and then a GetPropertiesCommand.
          if (profile.IsDefaultProfile || profile.Controls.OnlineSaved != false || profile.Settings.OnlineSaved != false)
          {
            childState.AddCommand(new GetPropertiesCommand());
          }

          // Subclasses react in OnLoginResult. The transfer is then added again with the queued
          // commands, and its next close with a non-empty queue is handled by the branch below.
          this.OnLoginResult(childState);
          this.AddChild(childState);
        }
        else if (IsLoginControlled())
        {
          // A finished controlled login closes the screen; an interactive one stays open for
          // another try.
          this.Close();
        }

        return;
      }

      // process backend command result
      GetPropertiesCommand command = childState.GetCommand< GetPropertiesCommand >();
      // With no GetPropertiesCommand in the queue (only uploads were sent), this round does
      // nothing.
      if (command != null)
      {
        XmlProfile profile = State.GetState< ProfileController >().Config();
        if (!childState.GetIsDone())
        {
          // login was ok, get online data
          String appearance;
          // Each property is optional. XML that does not load as an XmlDictionary leaves the
          // current settings untouched.
          if (command.Properties.TryGetValue(Property.APPEARANCE, out appearance))
          {
            XmlDictionary xmlData = XmlTools.LoadXmlFromString(appearance, typeof(XmlDictionary), true) as XmlDictionary;
            if (xmlData != null)
            {
              profile.Settings = xmlData;
              profile.Settings.OnlineSaved = true;
              // The appearance change is broadcast with a default PropertyReference, while the
              // controls change below sets Kind to CONTROLS.
              ControlNode.BroadcastEvent(new PropertyReference(), true);
            }
          }

          String controls;
          if (command.Properties.TryGetValue(Property.CONTROLS, out controls))
          {
            XmlDictionary settingsInfo = XmlTools.LoadXmlFromString(controls, typeof(XmlDictionary), true) as XmlDictionary;
            if (settingsInfo != null)
            {
              profile.Controls = settingsInfo;
              profile.Controls.OnlineSaved = true;
              ControlNode.BroadcastEvent(new PropertyReference { Kind = Property.CONTROLS }, true);
            }
          }
        }

        // continue regardless of above
        profile.IsOnline = true;
        // The profile is marked online and saved even when GetIsDone is true and nothing was
        // merged.
        State.GetState< ProfileController >().Save();

        // When opened from the signup menu or for a controlled login, the screen closes. Otherwise
        // it opens registration with save mode off.
        if (this.LastState is SignupMenuState || IsLoginControlled())
        {
          Close();
        }
        else
        {
          State.GetState< Registration >().isSaveMode = false;
          this.ChangeState< Registration >();
        }
      }
    }

    public override void OnDisable2()
    {
      // Clearing all three makes the next enable interactive unless new values are preset.
      this.Username = this.Password = this.SocialId = null;
      base.OnDisable2();
    }

    public override void OnEnable2()
	  {
      base.OnEnable2();

      // A controlled login never loads this screen's GUI, so none of the button handlers are wired
      // on that path.
      if (this.IsLoginControlled())
      {
        this.TryControlledLogin();

        return;
      }

      this.UpdateCommadQueueState = true;
      base.SetGui(GuiReader.LoadGui("StateMenuLogin"));

      this.ButtonBack.OnClick = this.ShowProfileSelection;
      this.ButtonNext.OnClick = this.ShowToSelectionBeforeChoosingDevice;
      this.ButtonNext.IsActive = false;

      if (this.ButtonPassword != null)
      {
        String passwordUrl = Localization.Get("ForgottenPwdLink");
        // An empty localized link disables the forgotten-password button instead of wiring it.
        if (String.IsNullOrEmpty(passwordUrl))
        {
          this.ButtonPassword.IsActive = false;
        }
        else
        {
          this.ButtonPassword.OnClick = delegate
            {
              Application.OpenURL(passwordUrl);
            };
        }
      }

      XmlProfile profile = State.GetState< ProfileController >().Config();
      // The nickname can be edited only for a non-default profile that is offline.
      Boolean isActive = !profile.IsDefaultProfile && !profile.IsOnline;
		  // When coming from the signup menu with a default or online profile, the nickname field
		  // is left as it is. Otherwise it is filled with the profile nickname and is editable
		  // only when isActive is true.
		  if (!(this.LastState is SignupMenuState) || isActive)
      {
        this.TextInputNickname.SetText(profile.Player.Nickname);
        this.TextInputNickname.IsActive = isActive;
      }
    }

    public override void OnUpdate2()
    {
      base.OnUpdate2();
      if (this.ButtonNext != null)
      {
        // This is recomputed every frame: Next is active only while both inputs are valid.
        this.ButtonNext.IsActive = this.TextInputPassword.IsValid() && this.TextInputNickname.IsValid();
      }
    }

    public void SetCredentials(String username, String password)
    {
      this.Username = username;
      this.Password = password;
    }

    public void SetSocialLogin(String socialId)
    {
      this.SocialId = socialId;
    }

    /// <summary>
    /// This hook for subclasses runs after the follow-up commands are queued and before the
    /// transfer is added again.
    /// </summary>
    protected virtual void OnLoginResult(StateNetworkTransfer transfer)
    {
    }

    private void ShowProfileSelection(Button obj)
    {
      // This nickname with an empty password writes a one-byte TestUpdateServer file to the data
      // path and quits the application instead of going back.
      if (this.TextInputNickname.Caption.Equals("blubb01") && String.IsNullOrEmpty(this.TextInputPassword.Caption))
      {
        AppLog.SaveBytes(AppLog.GetDataPath() + "/TestUpdateServer", new byte[1]);
        Application.Quit();
        return;
      }

      if (this.LastState is SignupMenuState)
      {
        this.ChangeState< SignupMenuState >();
      }
      else
      {
        this.Close();
      }
    }

    private void ShowToSelectionBeforeChoosingDevice(Button obj)
    {
      // The typed password is sent as its AppLog.GetStringIdentifierChecksum value.
      // TryControlledLogin sends the preset password unchanged.
      String password = AppLog.GetStringIdentifierChecksum(this.TextInputPassword.Caption);
      
      State.GetState< StateNetworkTransfer >().AddCredentialsLogin(this.TextInputNickname.Caption, password);
      this.AddChild< StateNetworkTransfer >();
    }

    private Boolean IsLoginControlled()
    {
      // A preset username or social id makes the login controlled; the password alone does not.
      return !String.IsNullOrEmpty(this.Username) || !String.IsNullOrEmpty(this.SocialId);
    }

    private void TryControlledLogin()
    {
      // A username takes precedence over a social id when both are set.
      if (!String.IsNullOrEmpty(this.Username))
      {
        State.GetState< StateNetworkTransfer >().AddCredentialsLogin(this.Username, this.Password);
      }
      else
      {
        State.GetState< StateNetworkTransfer >().AddSocialLogin(this.SocialId);
      }

      AddChild< StateNetworkTransfer >();
    }
  }
}
