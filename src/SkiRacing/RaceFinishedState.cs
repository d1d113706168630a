/*
 * Runs the screen shown after a race ends. On enable it wires the menu buttons, poses the player
 * skier and camera at the finish markers, and fills a ranking table. Training races build the
 * table from the current and previous result; other races use the public national or international
 * lists and also update the competition rank records. OnPreUpdate waits up to five seconds, or
 * until a key is pressed after all keys were released. From then on, each frame
 * ShowRankingWhenReady shows queued messages one at a time as child message states and finally
 * reveals the ranking and the menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using C = global::GameServer;
using S = global::b;
using U = global::StartMenu;

namespace SkiRacing
{
	public class RaceFinishedState : State
	{
		/// <summary>
		/// Queued texts shown oldest first by ShowNextMessage, after BonusCode and before
		/// PendingMessage; cleared on disable.
		/// </summary>
		public System.Collections.Generic.List<System.String> PendingMessages = new System.Collections.Generic.List<System.String>();
		public System.String PendingMessage;
		/// <summary>
		/// Competitions that UpdateCompetitionRanks marks featured for non-tournament races; unlike
		/// the message fields, this list is not cleared on disable.
		/// </summary>
		public System.Collections.Generic.List<System.Int32> CompetitionIds = new System.Collections.Generic.List<System.Int32>();
		public System.String BonusCode;
		public Magic.Gui.Unity.Controls.Button ButtonRanking;
		public Magic.Gui.Unity.Controls.Button ButtonReplay;
		public Magic.Gui.Unity.Controls.Button ButtonRestart;
		public Magic.Gui.Unity.Controls.Button ButtonStartMenu;
		public Magic.Gui.Unity.Controls.Canvas CanvasMenu;
		public Magic.Gui.Unity.Controls.Canvas CanvasRank;
		public Magic.Gui.Unity.Controls.Canvas CanvasRanking;
		public Magic.Gui.Unity.Controls.Canvas CanvasRankingRoot;
		public Magic.Gui.Unity.Controls.Canvas CanvasRankingSwitch;
		/// <summary>
		/// Result to compare against; null means there is no earlier result, which counts as both a
		/// win and a new best.
		/// </summary>
		public global::SkiRacing.IRaceResult PreviousResult;
		public Magic.Gui.Unity.Controls.Image ImageRanking;
		public Magic.Gui.Unity.Controls.Label LabelRankTitle;
		public Magic.Gui.Unity.Controls.Label LabelRankTitleSub;
		public System.Collections.Generic.List<global::GameServer.GetRankingCommand.RankingEntry> NationalRankings;
		public System.Collections.Generic.List<global::GameServer.GetRankingCommand.RankingEntry> InternationalRankings;
		/// <summary>
		/// Set only for training races; it decides the ranking order, the Id shown as rank, and
		/// which row is highlighted.
		/// </summary>
		private System.Boolean isNewBest;
		/// <summary>
		/// Becomes true on the first frame with no key held, so a key still held from the race does
		/// not skip the delay.
		/// </summary>
		private System.Boolean inputReleased;
		private System.Boolean showInternational;
		private System.Boolean isTournament;
		private System.Boolean isTraining;
		private System.Collections.Generic.List<Magic.Gui.Unity.Controls.Canvas> rankRows = new System.Collections.Generic.List<Magic.Gui.Unity.Controls.Canvas>();
		/// <summary>
		/// Seconds left before results may appear.
		/// </summary>
		private System.Single resultDelay = 5f;

		public RaceFinishedState() : base()
		{
		}

		public override void OnDisable2()
		{
			base.OnDisable2();
			// Clearing these makes the next visit start with no messages, bonus code or previous
			// result unless they are assigned again.
			this.PendingMessages.Clear();
			this.BonusCode = System.String.Empty;
			this.resultDelay = 5f;
			this.inputReleased = false;
			this.rankRows.Clear();
			this.PreviousResult = null;
			this.PendingMessage = null;
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			this.SetGui((S.ConsoleState)GuiReader.LoadGui("StateGameRaceFinished"));
			ButtonRestart.OnClick = new System.Action<Magic.Gui.Unity.Controls.Button>(delegate(Magic.Gui.Unity.Controls.Button button)
			{
				this.Restart();
			});
			ButtonReplay.OnClick = new System.Action<Magic.Gui.Unity.Controls.Button>(delegate(Magic.Gui.Unity.Controls.Button button)
			{
				this.LeaveResults(true);
			});
			ButtonStartMenu.OnClick = new System.Action<Magic.Gui.Unity.Controls.Button>(delegate(Magic.Gui.Unity.Controls.Button button)
			{
				this.LeaveResults(false);
			});
			ButtonRanking.OnClick = new System.Action<Magic.Gui.Unity.Controls.Button>(delegate(Magic.Gui.Unity.Controls.Button button)
			{
				this.ToggleRanking();
			});
			// The menu stays hidden until ShowRankingWhenReady reveals it.
			CanvasMenu.Visible = false;
			RaceGameState race = State.GetState<RaceGameState>();
			this.isTournament = ((global::Client.Screens.IRaceContext)race).GetRaceType() == Magic.Game.Common.User.RaceType.TOURNAMENT;
			this.isTraining = ((global::Client.Screens.IRaceContext)race).GetRaceType() == Magic.Game.Common.User.RaceType.TRAINING;
			// With no previous result the finish counts as won; otherwise only a strictly lower
			// final time wins, whereas isNewBest below also accepts an equal time.
			System.Boolean won = true;
			if (this.PreviousResult != null)
			{
				won = (race.CurrentTrack().PlayerSkier.RaceResult.FinalTime < this.PreviousResult.FinalTime);
			}
			// Both markers are looked up by scene object name. Without EndPosition the skier and
			// camera are left as they are; without EndCamera only the skier is moved.
			UnityEngine.GameObject endPosition = UnityEngine.GameObject.Find("EndPosition");
			if (endPosition != null)
			{
				race.CurrentTrack().PlayerSkier.ResetPose(new global::GameServer.PositionSample(endPosition.transform.position), new global::GameServer.Float4(endPosition.transform.rotation));
				race.CurrentTrack().PlayerSkier.Pose.Won = won;
				race.CurrentTrack().PlayerSkier.Status = Skier.SkierStatus.FINISHANIMATION;
				UnityEngine.GameObject endCamera = UnityEngine.GameObject.Find("EndCamera");
				if (endCamera != null)
				{
					race.CurrentTrack().CameraObject.GetComponent<SmoothFollowGame>().Pause = true;
					UnityEngine.Transform transform = race.CurrentTrack().CameraObject.transform;
					// Reparenting with identity local position, rotation and scale gives the
					// camera the EndCamera object's world pose.
					transform.parent = endCamera.transform;
					transform.localPosition = UnityEngine.Vector3.zero;
					transform.localRotation = UnityEngine.Quaternion.identity;
					transform.localScale = UnityEngine.Vector3.one;
				}
			}
			this.CanvasRankingRoot.Visible = false;
			State.GetState<global::GameServer.AdTextureCache>().ShowInterstitial();
			// Local games get no ranking title or table, and ShowRankingWhenReady then shows only
			// the menu.
			if (race.IsLocalGame())
			{
				return;
			}
			if (this.isTraining)
			{
				this.LabelRankTitle.SetText(global::b.Localization.Get("LabelTraining"));
				this.CanvasRankingSwitch.Visible = false;
				global::Client.Screens.RaceData result = race.CurrentTrack().PlayerSkier.RaceResult;
				// Ties count as a new best, so an equal time replaces the stored ghost.
				this.isNewBest = (this.PreviousResult == null || result.FinalTime <= this.PreviousResult.FinalTime);
				// Id is the rank printed in LabelRank, and the faster of the two runs gets 1.
				// Level holds the final time, which is divided by 1000 when formatted. A Score of
				// -1 leaves the percent label untouched.
				C.GetRankingCommand.RankingEntry currentEntry = new C.GetRankingCommand.RankingEntry
				{
					Name = result.Track.Name,
					Tag = result.Track.Edition,
					Level = result.FinalTime,
					Id = ((!this.isNewBest) ? 2 : 1),
					Score = -1f
				};
				System.Collections.Generic.List<C.GetRankingCommand.RankingEntry> entries = new System.Collections.Generic.List<C.GetRankingCommand.RankingEntry>
				{
					currentEntry
				};
				if (this.PreviousResult != null)
				{
					C.GetRankingCommand.RankingEntry previousEntry = new C.GetRankingCommand.RankingEntry
					{
						Name = this.PreviousResult.Track.Name,
						Tag = this.PreviousResult.Track.Edition,
						Level = this.PreviousResult.FinalTime,
						Id = ((!this.isNewBest) ? 1 : 2),
						Score = -1f
					};
					// Keeps the list in rank order: a new best stays at index 0 with the previous
					// run after it; otherwise the previous run is inserted in front.
					if (this.isNewBest)
					{
						entries.Add(previousEntry);
					}
					else
					{
						entries.Insert(0, previousEntry);
					}
				}
				this.ShowRanking(entries);
				if (this.isNewBest)
				{
					XmlGameUserConfig xmlGameUserConfig = (XmlGameUserConfig)State.GetState<global::Client.Screens.UserConfigState>().Config();
					// Ghosts are stored per track name and weather. A matching pair is
					// overwritten, otherwise a new pair is added, and then the user config is
					// saved.
					XmlGameUserConfig.GhostDataPair ghostDataPair = System.Linq.Enumerable.FirstOrDefault<XmlGameUserConfig.GhostDataPair>(xmlGameUserConfig.TrainingGhosts, (XmlGameUserConfig.GhostDataPair pair) => pair.Track == ((global::Client.Screens.IRaceContext)race).GetTrackName() && pair.Weather == ((global::Client.Screens.IRaceContext)race).GetWeather());
					if (ghostDataPair != null)
					{
						ghostDataPair.Data = result.Serialize();
					}
					else
					{
						xmlGameUserConfig.TrainingGhosts.Add(new XmlGameUserConfig.GhostDataPair
						{
							Data = result.Serialize(),
							Track = ((global::Client.Screens.IRaceContext)race).GetTrackName(),
							Weather = ((global::Client.Screens.IRaceContext)race).GetWeather()
						});
					}
					State.GetState<global::Client.Screens.UserConfigState>().Save();
				}
			}
			else
			{
				// Set to false so that the ToggleRanking call flips it to true, which means
				// non-training results open on the international list.
				this.showInternational = false;
				this.ToggleRanking();
				this.LabelRankTitle.SetText((!this.isTournament) ? global::b.Localization.Get("LabelQualification") : global::b.Localization.Get("LabelTournament"));
				this.UpdateCompetitionRanks();
			}
			this.LabelRankTitleSub.SetText(global::b.Localization.Get(((global::Client.Screens.IRaceContext)race).GetTrackName()));
		}

		public override void OnPreUpdate()
		{
			base.OnPreUpdate();
			// Example: a key held when the state opens leaves inputReleased false, so the full
			// five seconds run down. Once all keys are released, the next press sets the delay to
			// zero and the results appear that frame.
			if (!UnityEngine.Input.anyKey)
			{
				this.inputReleased = true;
			}
			else if (this.inputReleased)
			{
				this.resultDelay = 0f;
			}
			if (this.resultDelay > 0f)
			{
				this.resultDelay -= UnityEngine.Time.deltaTime;
			}
			else
			{
				// Called every frame once the delay has elapsed; it returns early while the
				// ranking is already visible or a message is open.
				this.ShowRankingWhenReady();
			}
		}

		private void ShowRanking(System.Collections.Generic.IList<global::GameServer.GetRankingCommand.RankingEntry> entries)
		{
			// A null or empty list leaves the existing rows unchanged.
			if (entries == null || entries.Count <= 0)
			{
				return;
			}
			// Rows cloned on an earlier call are removed so that switching lists does not stack
			// rows.
			foreach (Magic.Gui.Unity.Controls.Canvas canvas in this.rankRows)
			{
				canvas.RemoveFromParent();
			}
			this.rankRows.Clear();
			// On mobile at most nine rows are shown; other platforms show every entry.
			System.Int32 rowCount = (global::b.AppLog.GetPlatform() != MagicPlatform.MOBILE) ? entries.Count : System.Math.Min(entries.Count, 9);
			System.Single? rowOffset = this.CanvasRank.Top;
			// The template CanvasRank is row 0, and each clone is placed one row height below the
			// previous one. For example, with Top 100 and Height 40, rows 1 and 2 get Top 140 and
			// 180. A null Top stays null for every clone.
			for (System.Int32 i = 1; i < rowCount; i++)
			{
				Magic.Gui.Unity.Controls.Canvas row = this.CanvasRank.Clone(true) as Magic.Gui.Unity.Controls.Canvas;
				if (row != null)
				{
					if (rowOffset != null)
					{
						rowOffset = rowOffset + this.CanvasRank.Height;
					}
					row.Top = rowOffset;
					row.IsActive = i < entries.Count;
					if (row.IsActive)
					{
						this.FillRankRow(row, entries[i], i);
					}
					this.CanvasRank.parent.AddChild(row);
					this.rankRows.Add(row);
				}
			}
			// The template row is filled last, with the first entry.
			this.FillRankRow(this.CanvasRank, entries[0], 0);
		}

		private void FillRankRow(Magic.Gui.Unity.Controls.Control row, global::GameServer.GetRankingCommand.RankingEntry entry, System.Int32 index)
		{
			RaceGameState race = State.GetState<RaceGameState>();
			System.String playerName = race.CurrentTrack().PlayerSkier.RaceResult.Track.Name;
			Magic.Gui.Unity.Controls.Image background = row.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageBg");
			Magic.Gui.Unity.Controls.Image highlight = row.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageBgHl");
			if (background != null && highlight != null)
			{
				// Entries are matched to the player by name. In training both entries can carry
				// that name, so only the row holding the current run is highlighted: index 0 for a
				// new best, index 1 otherwise.
				System.Boolean isPlayer = playerName == entry.Name;
				if (((global::Client.Screens.IRaceContext)race).GetRaceType() == Magic.Game.Common.User.RaceType.TRAINING)
				{
					isPlayer &= ((!this.isNewBest) ? (index == 1) : (index == 0));
				}
				background.Visible = !isPlayer;
				highlight.Visible = isPlayer;
			}
			Magic.Gui.Unity.Controls.Label label = row.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelRank");
			if (label != null)
			{
				label.SetText(entry.Id.ToString());
			}
			Magic.Gui.Unity.Controls.Image flagImage = row.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageFlag");
			if (flagImage != null)
			{
				XmlAppEdition edition = ConfigApp.Get<XmlAppSectionEditions>().GetEdition(entry.Tag);
				flagImage.Texture = this.GetFlagTexture(edition);
			}
			label = row.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelName");
			if (label != null)
			{
				label.SetText(entry.Name);
			}
			label = row.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelPercent");
			// A negative score, such as the -1 used for training rows, leaves the label as it was.
			if (label != null && entry.Score >= 0f)
			{
				label.SetText(entry.Score + "%");
			}
			label = row.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelResult");
			if (label != null)
			{
				// Example: a Level of 83456 becomes 83.456 seconds and is shown as 1:23.456.
				label.SetText(this.FormatTime(entry.Level / 1000f));
			}
		}

		private UnityEngine.Texture2D GetFlagTexture(XmlAppEdition edition)
		{
			System.String country = "International";
			// A missing edition or the international country code uses the International flag; any
			// other country builds the file name from the string form of the Country value.
			if (edition != null && edition.Country != (int)XmlAppEdition.CountryCode.INTERNATIONAL)
			{
				country = edition.Country.ToString();
			}
			return global::App.AssetBundles.AssetBundleManager.FindAsset("Gui/Textures/Flag" + country + ".png") as UnityEngine.Texture2D;
		}

		private void LeaveResults(System.Boolean replay)
		{
			if (replay)
			{
				RaceGameState race = State.GetState<RaceGameState>();
				U.RaceEntryState raceEntry = State.GetState<U.RaceEntryState>();
				// For a replay, the finished race result is handed to RaceEntryState as its race
				// options before switching to that state.
				raceEntry.RaceOptions = race.CurrentTrack().PlayerSkier.RaceResult;
				this.ChangeState<U.RaceEntryState>();
			}
			else
			{
				this.ChangeState<U.StartMenuState>();
			}
		}

		private void Restart()
		{
			this.ChangeState<global::SkiRacing.RaceLoadState>();
		}

		private System.Boolean ShowNextMessage()
		{
			// Shows at most one message per call, in priority order: the bonus code, then
			// PendingMessages oldest first, then PendingMessage. Each message is consumed as it is
			// shown, and the method returns false when nothing is left.
			if (!System.String.IsNullOrEmpty(this.BonusCode))
			{
				System.String message = global::b.Localization.Get("LabelBonuscodeMessage", null);
				// Without a localized template the raw bonus code is shown; otherwise [bonuscode]
				// in the template is replaced with it.
				if (!System.String.IsNullOrEmpty(message))
				{
					message = message.Replace("[bonuscode]", this.BonusCode);
				}
				else
				{
					message = this.BonusCode;
				}
				this.AddChild<global::Client.Screens.MessageState>();
				State.GetState<global::Client.Screens.MessageState>().Text.SetText(message);
				this.BonusCode = System.String.Empty;
				return true;
			}
			if (this.PendingMessages.Count > 0)
			{
				System.String warning = this.PendingMessages[0];
				this.PendingMessages.RemoveAt(0);
				this.AddChild<global::Client.Screens.MessageState>();
				State.GetState<global::Client.Screens.MessageState>().Text.SetText(warning);
				return true;
			}
			if (!System.String.IsNullOrEmpty(this.PendingMessage))
			{
				this.AddChild<global::Client.Screens.MessageState>();
				State.GetState<global::Client.Screens.MessageState>().Text.SetText(this.PendingMessage);
				this.PendingMessage = null;
				return true;
			}
			return false;
		}

		private void ToggleRanking()
		{
			// Switches between the national and international lists, and the button image shows
			// either the international flag or the current edition's flag to match.
			this.showInternational = !this.showInternational;
			if (this.showInternational)
			{
				this.ImageRanking.Texture = global::App.AssetBundles.AssetBundleManager.FindAsset("Gui/Textures/FlagInternational.png") as UnityEngine.Texture2D;
			}
			else
			{
				this.ImageRanking.Texture = this.GetFlagTexture(State.GetState<global::GameServer.EditionSettings>().Edition);
			}
			this.ShowRanking((!this.showInternational) ? this.NationalRankings : this.InternationalRankings);
			// A relayout is requested only when the GUI is not already awaiting a full layout.
			if (!this.GetGui().NeedsLayout())
			{
				this.CanvasRanking.Relayout();
			}
		}

		private System.String FormatTime(System.Single seconds)
		{
			// Whole minutes are removed and the remainder is printed with two integer and three
			// decimal digits; for example, 125.5 seconds gives 2:05.500.
			System.Int32 minutes = (System.Int32)(seconds / 60f);
			seconds -= (float)(minutes * 60);
			return minutes + ":" + seconds.ToString("00.000");
		}

		private void ShowRankingWhenReady()
		{
			if (this.CanvasRankingRoot.Visible)
			{
				return;
			}
			// Nothing happens while a message child is open, so each message must be closed before
			// the next message or the ranking appears.
			if (((ControlNode)this).HasChild((ControlNode controlNode) => controlNode is global::Client.Screens.MessageState))
			{
				return;
			}
			if (State.GetState<RaceGameState>().IsLocalGame())
			{
				this.CanvasMenu.Visible = true;
			}
			else if (this.isTraining || !this.ShowNextMessage())
			{
				State.GetState<RaceGameState>().Controls.HideHud();
				this.CanvasRankingRoot.Visible = true;
				this.CanvasMenu.Visible = true;
			}
		}

		private void UpdateCompetitionRanks()
		{
			// The shared dictionary on ModeGameMenu is created on first use.
			if (State.GetState<ModeGameMenu>().CompetitionRanks == null)
			{
				State.GetState<ModeGameMenu>().CompetitionRanks = new System.Collections.Generic.Dictionary<System.Int32, C.RankInfo>();
			}
			global::SkiRacing.IRaceResult result = State.GetState<RaceGameState>().CurrentTrack().PlayerSkier.RaceResult;
			System.String playerName = result.Track.Name;
			// Without national rankings, no rank record is touched.
			if (this.NationalRankings == null)
			{
				return;
			}
			for (System.Int32 i = 0; i < this.NationalRankings.Count; i++)
			{
				// Every entry whose name matches the player triggers the update, so duplicate
				// names repeat it.
				if (this.NationalRankings[i].Name.Equals(playerName))
				{
					// Tournament and closed tournament results store the entry's Level as the tier
					// and its Id as the rank under the tournament id. An existing record is
					// updated; otherwise a featured, open record is added.
					if (((global::Client.Screens.IRaceContext)State.GetState<RaceGameState>()).GetRaceType() == Magic.Game.Common.User.RaceType.TOURNAMENT || ((global::Client.Screens.IRaceContext)State.GetState<RaceGameState>()).GetRaceType() == Magic.Game.Common.User.RaceType.TOURNAMENT_CLOSED)
					{
						System.Int32 key = ((global::Client.Screens.IRaceContext)State.GetState<RaceGameState>()).GetTournamentId();
						C.RankInfo rankInfo;
						if (State.GetState<ModeGameMenu>().CompetitionRanks.TryGetValue(key, out rankInfo))
						{
							rankInfo.Tier = this.NationalRankings[i].Level;
							rankInfo.Rank = this.NationalRankings[i].Id;
						}
						else
						{
							State.GetState<ModeGameMenu>().CompetitionRanks.Add(key, new C.RankInfo
							{
								Id = key,
								IsFeatured = true,
								IsOpen = true,
								Tier = this.NationalRankings[i].Level,
								Rank = this.NationalRankings[i].Id
							});
						}
					}
					else
					{
						// Other races mark every id in CompetitionIds as featured, adding any
						// missing ones with tier and rank zero.
						for (System.Int32 j = 0; j < this.CompetitionIds.Count; j++)
						{
							System.Int32 competitionId = this.CompetitionIds[j];
							C.RankInfo competitionRank;
							State.GetState<ModeGameMenu>().CompetitionRanks.TryGetValue(competitionId, out competitionRank);
							if (competitionRank != null)
							{
								competitionRank.IsFeatured = true;
							}
							else
							{
								State.GetState<ModeGameMenu>().CompetitionRanks.Add(competitionId, new C.RankInfo
								{
									Id = competitionId,
									IsFeatured = true,
									IsOpen = true,
									Tier = 0,
									Rank = 0
								});
							}
						}
					}
				}
			}
		}
	}
}
