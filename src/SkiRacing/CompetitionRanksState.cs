/*
 * Fetches competition rank data after login. When the profile is not the default one and ModeMenu
 * has no ranks cached, it queues a GetRankInfoCommand on the login transfer. When that transfer
 * closes, it copies the command's rank infos into ModeMenu.
 */
using Magic;
using Magic.Gui.Unity;
using Magic.Game.Common.Profile;
using UnityEngine;
using Client.Screens;
using GameServer;

namespace SkiRacing
{
	public class CompetitionRanksState : LoginMenu
	{
		protected override void OnLoginResult(StateNetworkTransfer proc)
		{
			XmlProfile xmlProfile = State.GetState<ProfileController>().Config();
			if (!xmlProfile.IsDefaultProfile && State.GetState<ModeMenu>().CompetitionRanks == null)
			{
				proc.AddCommand(new GetRankInfoCommand(null));
			}
		}

		public override void OnChildClosed(ControlNode node)
		{
			StateNetworkTransfer transfer = node as StateNetworkTransfer;
			if (!(transfer == null))
			{
				GetRankInfoCommand command = transfer.GetCommand<GetRankInfoCommand>();
				// Ranks are stored only when GetIsDone is false and the command reports no error.
				if (!transfer.GetIsDone() && command != null && !command.HasError())
				{
					State.GetState<ModeMenu>().CompetitionRanks = command.RankInfos;
				}
				// Only transfer children reach the base handler; any other closed child is ignored
				// here.
				base.OnChildClosed(node);
			}
		}
	}
}
