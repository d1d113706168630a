/*
 * Tells the player whether a track's qualifier competition is active and, if not, roughly when it
 * starts. On enable, it reuses the stored calendar while the last fetch is still younger than the
 * time left to the start. Otherwise it fetches the calendar through a network transfer child.
 * Closing the result message closes this state, and the result field records the outcome.
 */
using System;
using System.Xml.Serialization;
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common.Profile;
using UnityEngine;
using b;
using Client.Screens;
using GameServer;
using Persistence;

namespace SkiRacing
{
	public class TrackActivationState : State
	{
		public enum ActivationResult
		{
			RESULT_TRACK_ACTIVE = 0,
			RESULT_TRACK_INACTIVE = 1,
			RESULT_UPDATE_FAILED = 2,
			RESULT_CANCEL = 3
		}

		public string trackName;

		public DateTime serverTime;

		/// <summary>
		/// Offset from the last successful fetch that returned a season, compared with
		/// AppLog.GetTime() to measure elapsed seconds; while it is zero, every enable fetches
		/// again.
		/// </summary>
		public double lastCalendarTime;

		public ActivationResult result;

		public override void OnChildClosed(ControlNode node)
		{
			base.OnChildClosed(node);
			MessageState messageState = node as MessageState;
			if (messageState != null)
			{
				Close();
				return;
			}
			StateNetworkTransfer transfer = node as StateNetworkTransfer;
			if (transfer != null)
			{
				// GetIsDone being true is treated as a failed update: the result becomes
				// RESULT_UPDATE_FAILED and no message is shown.
				if (transfer.GetIsDone())
				{
					result = ActivationResult.RESULT_UPDATE_FAILED;
					Close();
					return;
				}
				CompetitionCalendarCommand command = transfer.GetCommand<CompetitionCalendarCommand>();
				if (command != null)
				{
					if (command.Season != null)
					{
						State.GetState<UserConfigState>().Config().TrackActivation.Encoded = command.Season;
						State.GetState<UserConfigState>().Config().TrackActivation.UpdateXml();
						State.GetState<UserConfigState>().Save();
						serverTime = command.Timestamp;
						lastCalendarTime = command.Offset;
					}
					// The message is shown even when no season came back, using the stored
					// calendar; delta is zero because the timestamp was just received.
					ShowResult(command.Timestamp, 0.0);
				}
			}
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			IsModal = true;
			result = ActivationResult.RESULT_CANCEL;
			if (lastCalendarTime > 0.0)
			{
				XmlTrackActivatorEntry xmlTrackActivatorEntry = FindQualifierEntry();
				if (xmlTrackActivatorEntry != null)
				{
					// Seconds from the stored server time to the qualifier's local start,
					// truncated to whole seconds.
					double num = (int)(xmlTrackActivatorEntry.LocalStartDate - serverTime).TotalSeconds;
					AppLog.Log(LogCat.TRACKACTIVATION, string.Empty + num + " seconds until the track gets activated");
					if (num > 0.0)
					{
						AppLog.Log(LogCat.TRACKACTIVATION, "track is still not active");
						double num2 = AppLog.GetTime() - lastCalendarTime;
						AppLog.Log(LogCat.TRACKACTIVATION, "it has been " + num2 + " seconds since the last getCompetitionCalendar");
						// Example: the start is 3600 s away and the last fetch was 600 s ago;
						// since 600 <= 3600, the cached data is shown with a 600 s correction.
						if (num2 <= num)
						{
							AppLog.Log(LogCat.TRACKACTIVATION, "show result directly");
							ShowResult(serverTime, num2);
							return;
						}
					}
				}
			}
			string id = State.GetState<EditionSettings>().Edition.Id;
			State.GetState<StateNetworkTransfer>().AddCommand(new CompetitionCalendarCommand(null, id));
			string text = Localization.Get("StateGameMenuActivateTracks.Text.ActivatingTrack");
			text = text.Replace("[track]", Localization.Get(trackName));
			State.GetState<StateNetworkTransfer>().CustomErrorText = text;
			AddChild<StateNetworkTransfer>();
		}

		private XmlTrackActivatorEntry FindQualifierEntry()
		{
			XmlTrackActivatorEntry[] tracks = State.GetState<UserConfigState>().Config().TrackActivation.GetDecoded().Tracks;
			int num = State.GetState<EditionSettings>().GetTrackId(trackName);
			// Returns the first qualifier entry matching the track's id, or null if none matches.
			for (int i = 0; i < tracks.Length; i++)
			{
				XmlTrackActivatorEntry xmlTrackActivatorEntry = tracks[i];
				if (xmlTrackActivatorEntry.TrackId == num && xmlTrackActivatorEntry.IsQualifier)
				{
					return xmlTrackActivatorEntry;
				}
			}
			return null;
		}

		private void ShowResult(DateTime startTime, double delta)
		{
			bool flag = false;
			DateTime startTime2 = DateTime.Now;
			bool flag2 = false;
			XmlTrackActivatorEntry xmlTrackActivatorEntry = FindQualifierEntry();
			if (xmlTrackActivatorEntry != null)
			{
				flag2 = true;
				flag = xmlTrackActivatorEntry.IsEnabled;
				startTime2 = xmlTrackActivatorEntry.LocalStartDate;
			}
			string text = "StateGameMenuActivateTracks.Text";
			string text2 = Localization.Get(text + ((!flag2) ? ".ResultNoCompetition" : ((!flag) ? ".ResultDisabled" : ".ResultEnabled")));
			string value = Localization.Get(trackName);
			text2 = text2.Replace("[track]", value);
			if (flag2 && !flag)
			{
				// Example: a start at 14:00, a reference time of 11:30 and a delta of 1800 s leave
				// 2 hours.
				TimeSpan timeSpan = startTime2.Subtract(startTime).Subtract(TimeSpan.FromSeconds(delta));
				AppLog.Log(LogCat.TRACKACTIVATION, "diff from server: " + timeSpan.TotalSeconds);
				string text3;
				int num;
				// A negative time, or more than 12 whole hours, shows the Later text. From 1 to 12
				// hours shows hours. Under an hour rounds minutes up with a minimum of 1, so 30
				// seconds reads as 1 minute.
				if (timeSpan.TotalSeconds < 0.0)
				{
					text3 = Localization.Get(text + ".Later");
				}
				else
				{
					num = (int)timeSpan.TotalHours;
					text3 = Localization.Get(text + ((num <= 12) ? ".Time" : ".Later"));
					if (num <= 12)
					{
						if (num > 0)
						{
							text3 = text3.Replace("[time]", num.ToString());
							text3 = text3.Replace("[unit]", Localization.Get(text + ".Hours"));
						}
						else
						{
							num = (int)MathUtil.Ceil((float)timeSpan.TotalMinutes);
							num = MathUtil.Max(num, 1);
							text3 = text3.Replace("[time]", num.ToString());
							text3 = text3.Replace("[unit]", Localization.Get(text + ".Minutes"));
						}
					}
				}
				text2 = text2 + " " + text3;
			}
			AddChild<MessageState>();
			State.GetState<MessageState>().Text.SetText(text2);
			// A missing qualifier entry also counts as inactive.
			result = ((!flag) ? ActivationResult.RESULT_TRACK_INACTIVE : ActivationResult.RESULT_TRACK_ACTIVE);
		}
	}
}
