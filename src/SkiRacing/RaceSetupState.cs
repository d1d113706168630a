/*
 * Uploads a finished race and, for qualifying and tournament races, also asks for rankings, a new
 * game and ghosts, then hands the replies to the race and results states. OnEnable2 queues the
 * commands on the shared StateNetworkTransfer state and opens it as a child. OnChildClosed runs
 * when a child closes, copies any command results it finds into RaceGameState and
 * RaceFinishedState, and then moves on to RaceFinishedState.
 */
using b;
using UnityEngine;
using Magic.Gui.Unity.Controls;
using Magic.Game.Common.User;
using Client.Screens;
using GameServer;
using Network;
using Magic.Game.Common.Profile;
using System.Xml.Serialization;
using Tuning;

namespace SkiRacing
{
    public class RaceSetupState : State
    {
        public RaceSetupState()
        {
        }

        public override void OnChildClosed(ControlNode child)
        {
            base.OnChildClosed(child);
            StateNetworkTransfer transfer = child as StateNetworkTransfer;
            // Results are copied only when the closed child is the network transfer and GetIsDone
            // returns false; any other child goes straight to the results state with nothing
            // copied.
            if (transfer != null && transfer.GetIsDone() == false)
            {
                RaceGameState raceState = State.GetState<RaceGameState>();
                RaceFinishedState finishedState = State.GetState<RaceFinishedState>();
                // Every lookup is null-checked because OnEnable2 queues the ranking, game and
                // ghost commands only for qualifying and tournament races.
                GetRankingCommand rankingCommand = transfer.GetCommand<GetRankingCommand>();
                if (rankingCommand != null)
                {
                    finishedState.NationalRankings = rankingCommand.TopEntries;
                    finishedState.InternationalRankings = rankingCommand.ExtraEntries;
                }
                GetGhostCommand ghostCommand = transfer.GetCommand<GetGhostCommand>();
                if (ghostCommand != null)
                {
                    raceState.AddGhost(ghostCommand.Owner);
                    raceState.RankingEntries = ghostCommand.Ghosts;
                }
                NewGameRequest newGame = transfer.GetCommand<NewGameRequest>();
                if (newGame != null)
                {
                    raceState.SetGame(newGame.GameId, newGame.Duration);
                }
                SendGameRequest sendGame = transfer.GetCommand<SendGameRequest>();
                if (sendGame != null)
                {
                    finishedState.BonusCode = sendGame.ResultCode;
                    finishedState.PendingMessages = sendGame.Warnings;
                    finishedState.PendingMessage = sendGame.Note;
                    finishedState.CompetitionIds = sendGame.ResultValues;
                    ChangeState(State.GetState<RaceFinishedState>());
                    // Returning here keeps the state change at the end of the method from running
                    // a second time.
                    return;
                }
            }
            ChangeState(State.GetState<RaceFinishedState>());
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            RaceGameState raceState = State.GetState<RaceGameState>();
            SendGameRequest.GameData param;
            param = default(SendGameRequest.GameData);
            
            RaceData raceResult = raceState.CurrentTrack().PlayerSkier.RaceResult;
            // A zero credit is logged as an error, but the result is still sent unchanged.
            if (raceResult.Credit == 0)
            {
                AppLog.Error("Credit in race data is 0", null);
            }
            param.Credit = raceResult.Credit;
            param.Data = raceResult.Serialize();
            param.Time = raceResult.FinalTime;
            State.GetState<StateNetworkTransfer>().AddCommand(new SendGameRequest(null, param));
            // Qualifying requests are keyed by track id and weather, while both tournament kinds
            // are keyed by tournament id plus a private flag.
            if (raceState.GetRaceType() == RaceType.QUALIFYING)
            {
                State.GetState<StateNetworkTransfer>().AddCommand(new GetRankingCommand(null, raceState.TrackId, (int)raceState.GetWeather(), 9));
                State.GetState<StateNetworkTransfer>().AddCommand(new NewGameRequest(null, raceState.TrackId, (int)raceState.GetWeather()));
                State.GetState<StateNetworkTransfer>().AddCommand(new GetGhostCommand(null, raceState.GhostMode, raceState.GhostParam, raceState.TrackId, (int)raceState.GetWeather()));
            }
            else if (raceState.GetRaceType() == RaceType.TOURNAMENT || raceState.GetRaceType() == RaceType.PRIVATETOURNAMENT)
            {
                bool isPrivateTournament = (raceState.GetRaceType() == RaceType.PRIVATETOURNAMENT);
                State.GetState<StateNetworkTransfer>().AddCommand(new GetRankingCommand(null, raceState.GetTournamentId(), 9));
                State.GetState<StateNetworkTransfer>().AddCommand(new NewGameRequest(null, raceState.GetTournamentId(), isPrivateTournament));
                State.GetState<StateNetworkTransfer>().AddCommand(new GetGhostCommand(null, raceState.GhostMode, raceState.GhostParam, raceState.GetTournamentId(), isPrivateTournament));
            }
            // Opening the transfer as a child is what later leads to OnChildClosed being called
            // with the queued replies.
            AddChild<StateNetworkTransfer>();
            // Clearing the game and ghost here means only the NewGameRequest and GetGhostCommand
            // replies handled in OnChildClosed give them new values.
            raceState.SetGame(0, 0f);
            raceState.AddGhost(null);
        }
    }
}
