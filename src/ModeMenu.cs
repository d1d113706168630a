/*
 * Top-level menu mode that hosts one menu page as its child: the page cached when it was last
 * disabled, or else MainMenu. It keeps the current profile's IsOnline flag up to date: a finished
 * login transfer sets it, and each update clears it when the transfer is missing or disconnected.
 * When the profile buttons exist, it shows the profile name styled by online state and offers
 * switching, creating, deleting and logging in; switching logs in with the newly selected profile
 * through LoginMenu. Child screens call SetHelpEnabled and SetContentEnabled to hide parts of this
 * GUI while they are open.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Linq;

using b;
using Client.Screens;
using GameServer;
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common.Profile;
using Protocols;
using Tuning;

public class ModeMenu : State
{
  /// <summary>
  /// Every control marked this way may be null. OnLateEnable and RefreshProfileControls test only
  /// ButtonProfileChange before using the other profile controls, so these need to be present
  /// together.
  /// </summary>
  [PlatformAttribute(new MagicPlatform[] { })]
	public Button ButtonHelp;
  [PlatformAttribute(new MagicPlatform[] { })]
  public Button ButtonProfileChange;
  [PlatformAttribute(new MagicPlatform[] { })]
  public Button ButtonProfileDelete;
  [PlatformAttribute(new MagicPlatform[] { })]
  public Button ButtonProfileNew;
  [PlatformAttribute(new MagicPlatform[] { })]
  public Button ButtonProfileSwitchL;
  [PlatformAttribute(new MagicPlatform[] { })]
  public Button ButtonProfileSwitchR;
	public Dictionary<Int32, RankInfo> CompetitionRanks;
	/// <summary>
	/// StartModePlay invokes this without a null check, so it has to be set first.
	/// </summary>
	public Action GotoModePlayAction;
  [PlatformAttribute(new MagicPlatform[] { })]
  public Label LabelProfileName;

	/// <summary>
	/// The first State child at disable time, which OnEnable2 adds back.
	/// </summary>
	private ControlNode CachedState;
	private StartTournamentModeRequest.TournamentInfo TournamentInfoValue;

	/// <summary>
	/// The setter stamps the current nickname into Description, and the getter returns the info
	/// only while that nickname is still active. For example, set under profile A, it reads null
	/// after switching to B and returns again after switching back to A.
	/// </summary>
	public StartTournamentModeRequest.TournamentInfo TournamentInfo
  {
		get
    {
      // do not return tournament info from different players
			return TournamentInfoValue != null && TournamentInfoValue.Description == State.GetState< ProfileController >().Config().Player.Nickname ? TournamentInfoValue : null;
		}
		set
    {
			if ((TournamentInfoValue = value) != null)
      {
				TournamentInfoValue.Description = State.GetState< ProfileController >().Config().Player.Nickname;
      }
		}
	}

	public override void OnChildClosed(ControlNode node)
  {
		StateNetworkTransfer connectState = node as StateNetworkTransfer;
    if (connectState != null && connectState.IsCommandQueueEmpty())
    {
      // A transfer that closes with an empty queue sets IsOnline to the inverse of GetIsDone.
      State.GetState< ProfileController >().Config().IsOnline = !connectState.GetIsDone();
    }
    base.OnChildClosed(node);
	}

  public override void OnDisable2()
	{
    // remeber old child states to restore it if possible
		this.CachedState = this.GetChildren().OfType< State >().FirstOrDefault();
    base.OnDisable2();
	}

  public override void OnEnable2()
	{
		base.OnEnable2();
    
    // The returned state is discarded; the call only obtains the registration state matching the
    // platform: RegistrationForm off mobile and QuickRegistration on mobile.
    if (AppLog.GetPlatform() != MagicPlatform.MOBILE)
    {
      State.GetState< RegistrationForm >();
    }
    else
    {
      State.GetState< QuickRegistration >();
    }

		this.AddChild(this.CachedState ?? State.GetState< MainMenu >());
    
    // Lod stays disabled until OnLateEnable clears its CameraTransform and enables it again.
    Lod.Enabled = false;
    SendEvent("SetAdTextures", new PostLoadingAction(State.GetState< AdTextureCache >().AdTexture));
	}

	public override void OnEvent(object obj, ref Boolean consumed)
  {
		// A profile change refreshes the profile controls, and the event still goes on to the base
		// handler.
		if (obj is ProfileController.ProfileChangedSignal)
    {
      RefreshProfileControls();
    }

    base.OnEvent(obj, ref consumed);
	}

	protected override void OnLateEnable()
  {
    base.OnLateEnable();
    Lod.CameraTransform = null;
    Lod.Enabled = true;

    base.SetGui(GuiReader.LoadGui("ModeMenu"));

    if (this.ButtonHelp != null)
    {
      this.ButtonHelp.OnClick = this.ShowHelp;
    }

    if (this.ButtonProfileChange != null)
    {
      this.ButtonProfileSwitchL.OnClick = this.SwitchProfileLeft;
      this.ButtonProfileSwitchR.OnClick = this.SwitchProfileRight;
      this.ButtonProfileDelete.OnClick = this.DeleteProfil;
      this.ButtonProfileNew.OnClick = this.CreateProfile;
      this.ButtonProfileChange.OnClick = this.ShowLoginMenu;

      // update profile button text
      RefreshProfileControls();
    }
  }

  public override void OnUpdate2()
  {
    // logout if connection was lost
    LoginCredentials onlineController = State.GetState< StateNetworkTransfer >().GetTransfer();
    // This only takes a profile offline; going online happens through login results.
    if (State.GetState< ProfileController >().Config().IsOnline)
    {
      if (onlineController == null || !onlineController.IsConnected())
      {
        State.GetState< ProfileController >().Config().IsOnline = false;
      }
    }

    base.OnUpdate2();
	}

	public virtual void StartModePlay()
  {
    this.AddChild< LoadingState >();
    this.GotoModePlayAction.Invoke();
	}

	public virtual void SetHelpEnabled(Boolean show)
  {
		if (this.ButtonHelp != null)
    {
			this.ButtonHelp.Visible = show;
    }
	}

	public virtual void SetContentEnabled(Boolean show)
  {
		this.GetGui().Visible = show;
	}

  public void LoginWithProfile(XmlProfile profile)
  {
    // A nickname with a password starts a credentials login; otherwise the social id is used. If
    // the social id is also empty, LoginMenu sees no preset and shows its interactive form.
    if (!String.IsNullOrEmpty(profile.Player.Nickname) && !String.IsNullOrEmpty(profile.Player.Password))
    {
      State.GetState< LoginMenu >().SetCredentials(profile.Player.Nickname, profile.Player.Password);
    }
    else
    {
      State.GetState< LoginMenu >().SetSocialLogin(profile.Player.SocialId);
    }

    AddChild< LoginMenu >();
  }

	public void RefreshProfileControls()
  {
		if (this.ButtonProfileChange != null)
    {
      ProfileController profileManager = State.GetState< ProfileController >();
			this.LabelProfileName.SetText(profileManager.Config().Player.Nickname);
      // Online profiles are shown white and bold, offline ones gray and bold italic.
      LabelProfileName.SetTextColor(profileManager.Config().IsOnline ? Color.white : Color.gray);
      LabelProfileName.SetFontStyle(profileManager.Config().IsOnline ? FontStyle.Bold : FontStyle.BoldAndItalic);
      // The default profile cannot be used to open the login screen.
      this.ButtonProfileChange.IsActive = !profileManager.Config().IsDefaultProfile;
      // With one or no profiles in the list, deleting and switching are disabled.
      Boolean tooLessProfilesToDelete = ((ConfigHolder< XmlProfiles >)profileManager).Config().ProfilList.Count <= 1;
			this.ButtonProfileDelete.IsActive = !tooLessProfilesToDelete;
      this.ButtonProfileSwitchR.IsActive = !tooLessProfilesToDelete;
      this.ButtonProfileSwitchL.IsActive = !tooLessProfilesToDelete;
		}
	}

  /// <summary>
  /// The state is added to the current child page, not to ModeMenu; with no page, nothing happens.
  /// </summary>
  private void AddStateToChild< TType >() where TType : State
  {
    State currentState = this.GetChildren().OfType< State >().FirstOrDefault();
    if (currentState != null)
    {
      currentState.AddChild< TType >();
    }
  }

  private void ShowLoginMenu(Button obj)
  {
    State currentState = this.GetChildren().OfType< State >().FirstOrDefault();
    if (currentState != null)
    {
      currentState.AddChild(State.GetState< LoginMenu >());
    }
  }

  private void CreateProfile(Button obj)
  {
    State currentState = this.GetChildren().OfType< State >().FirstOrDefault();
    if (currentState != null)
    {
      currentState.AddChild(State.GetState< SignupMenuState >());
    }
  }

  private void ShowHelp(Button obj)
  {
    this.AddStateToChild< QuickHelp >();
  }

  private void SwitchProfileLeft(Button obj)
  {
    this.LoginWithProfile(State.GetState< ProfileController >().SelectPreviousProfile());
  }

  private void SwitchProfileRight(Button obj)
  {
    this.LoginWithProfile(State.GetState< ProfileController >().SelectNextProfile());
  }

  private void DeleteProfil(Button obj)
  {
    this.AddStateToChild< ProfileDelete >();
  }
}
