// Stands in for the game server: the answers about competitions. A competition is the qualifying on a
// track and weather (always open) or a tournament (one of Tournaments: a track and weather between two
// local times, open to the players whose best qualifying time there is within its threshold). newgame
// opens a run whose id the client races with as its credit; sendgame stores the run's time and data (the
// ghost); a ranking holds each player's best run that came in time and that no checker found invalid,
// best first, as "(rank,nick,time in ms,percent of the best time,edition)". There is no season to sign.
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using Code = Network.Command.ErrorCodes;

public partial class Server
{
  /// <summary>A tournament, raced on a track and weather from Start to End (local times).</summary>
  public class Tournament
  {
    public int Id, Track, Weather, Threshold;
    public string Title;
    public DateTime Start, End;
  }

  /// <summary>A game opened by newgame, with its time and data once sent; Status is what a checker found.</summary>
  class Run
  {
    public int Id, Time;
    public Account Player;
    public string Competition, Data;
    public DateTime End;
    public bool Late;
    public int? Status;
  }

  /// <summary>How long a qualifying game may take, in ms.</summary>
  const int RunDuration = 15 * 60 * 1000;

  /// <summary>The result checker's EventStatus for a forged run (FINISHED = 0, INVALID = 1).</summary>
  const int Invalid = 1;

  public readonly List<Tournament> Tournaments = new List<Tournament>();

  /// <summary>The operator's message of the day, and the bonus code handed out with an accepted qualifying run; empty unless set.</summary>
  public string MessageOfTheDay = string.Empty, BonusCode = string.Empty;
  readonly List<Run> runs = new List<Run>();

  Reply AnswerCompetition(string command, Dictionary<string, string> p, Account player)
  {
    string competition = Competition(p);
    List<Run> ranking = Ranking(competition);
    Run own = ranking.FirstOrDefault(r => r.Player == player);
    switch (command)
    {
      case "getcompetitioncalendar":
        return new Reply().Add(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString());
      case "startqualifyingmode":
        return new Reply().Add(MessageOfTheDay);
      case "starttournamentmode":
        return StartTournament(player);
      case "newgame":
        return NewGame(competition, player);
      case "sendgame":
        return SendGame(p, player);
      case "getranking":
        int count = int.Parse(Get(p, "maxquantity"));
        List<Run> national = ranking.Where(r => r.Player.Edition == player.Edition).ToList();
        return new Reply().Add(Entries(national, national.Take(count))).Add(Entries(ranking, ranking.Take(count)));
      case "getghost":
        Run ghost = Ghost(ranking, own, (GetGhostCommand.GhostModes)int.Parse(Get(p, "mode")), Get(p, "parameter"));
        // the ghost's nick, its data (which the client reads as Owner) and the entries of the ghost and the player
        if (ghost == null)
          return new Reply().Add(string.Empty).Add(string.Empty).Add(string.Empty);
        return new Reply().Add(ghost.Player.Nick).Add(ghost.Data).Add(Entries(ranking, new[] { ghost, own }.Where(r => r != null)));
      case "getmultighosts":
        if (own == null)
          return Reply.Error(Code.ERROR_GET_MULTI_GHOST, "No ghosts: you have no result here yet");
        // the player's entry, then "(nick,data,(entry))" for the runs ranked between the two places
        IEnumerable<Run> ghosts = Between(ranking, Get(p, "highrange"), Get(p, "lowrange")).Take(int.Parse(Get(p, "numghosts")));
        return new Reply().Add(Entries(ranking, new[] { own })).Add(string.Join(",", ghosts.Select(r => "(" + r.Player.Nick + "," + r.Data + "," + Entries(ranking, new[] { r }) + ")")));
      case "getrankinfo":
        return new Reply().Add(string.Concat(Tournaments.Select(t => RankInfo(t, player))));
      case "updatefriendranking":
        string[] friends = Get(p, "fbfriends").Trim('(', ')').Split(',');
        List<Run> circle = ranking.Where(r => r.Player == player || friends.Contains(r.Player.FacebookId)).ToList();
        // a third field, which the client requires and does not read
        return new Reply().Add(Entries(ranking, circle.Where(r => r.Player != player))).Add(Entries(circle, circle)).Add(string.Empty);
      case "getuncheckedgames":
        // a field a run: nick, the time sent (read as GameId, which the checker compares with its re-simulation),
        // the game id (read as Level, which comes back as setcheckedgame's credit), the data (Comment), the place (Quantity)
        var games = new Reply();
        foreach (Run run in Between(ranking, Get(p, "minrankingpos"), Get(p, "maxrankingpos")).Where(r => r.Status == null).Take(int.Parse(Get(p, "maxquantity"))))
          games.Add(run.Player.Nick + "," + run.Time + "," + run.Id + "," + run.Data + "," + (ranking.IndexOf(run) + 1));
        return games;
      case "setcheckedgame":
        Run checkedRun = runs.FirstOrDefault(r => r.Competition == competition && r.Data != null && r.Player.Nick == Get(p, "nick") && r.Id.ToString() == Get(p, "credit"));
        if (checkedRun == null)
          return Reply.Error(Code.ERROR_WRONGARGUMENTS, "No such game");
        checkedRun.Status = int.Parse(Get(p, "level"));
        return new Reply();
      case "stats_diga":
        return new Reply();
      case "facebookconnect":
        return Reply.Error(Code.ERROR_EXTERNALERROR, "Facebook sign-in is not available");
      default:
        return Reply.Error(Code.ERROR_UNKNOWNCOMMAND, "Unknown command " + command);
    }
  }

  /// <summary>The competition a command names: a tournament, a private tournament or the qualifying on a track and weather.</summary>
  static string Competition(Dictionary<string, string> p)
  {
    if (p.ContainsKey("tournamentid"))
      return "tournament " + p["tournamentid"];
    if (p.ContainsKey("privatetournamentid"))
      return "private tournament " + p["privatetournamentid"];
    return Qualifying(Get(p, "track") ?? Get(p, "trackid"), Get(p, "weather") ?? Get(p, "weatherid"));
  }

  static string Qualifying(object track, object weather)
  {
    return "track " + track + " weather " + weather;
  }

  /// <summary>Each player's best run in a competition that came in time and that no checker found invalid, best first.</summary>
  List<Run> Ranking(string competition)
  {
    return runs.Where(r => r.Competition == competition && r.Data != null && !r.Late && r.Status != Invalid)
      .GroupBy(r => r.Player).Select(g => g.OrderBy(r => r.Time).First()).OrderBy(r => r.Time).ThenBy(r => r.Id).ToList();
  }

  /// <summary>Entries of the shown runs, ranked by their place in a ranking.</summary>
  static string Entries(List<Run> ranking, IEnumerable<Run> shown)
  {
    return string.Join(",", shown.Select(r => "(" + (ranking.IndexOf(r) + 1) + "," + r.Player.Nick + "," + r.Time + "," + 100L * ranking[0].Time / Math.Max(r.Time, 1) + "," + r.Player.Edition + ")"));
  }

  /// <summary>The runs ranked from one place to another, both included, in either order.</summary>
  static IEnumerable<Run> Between(List<Run> ranking, string from, string to)
  {
    int first = int.Parse(from), last = int.Parse(to);
    return ranking.Where((r, index) => index + 1 >= Math.Min(first, last) && index + 1 <= Math.Max(first, last));
  }

  /// <summary>The run to race against: the next better one, the best, the one at a place, of a player or nearest a time.</summary>
  static Run Ghost(List<Run> ranking, Run own, GetGhostCommand.GhostModes mode, string parameter)
  {
    int number;
    int.TryParse(parameter, out number);
    switch (mode)
    {
      case GetGhostCommand.GhostModes.NEXT:
        return own == null ? ranking.LastOrDefault() : ranking[Math.Max(ranking.IndexOf(own) - 1, 0)];
      case GetGhostCommand.GhostModes.BEST:
        return ranking.FirstOrDefault();
      case GetGhostCommand.GhostModes.RANK:
        return ranking.ElementAtOrDefault(number - 1);
      case GetGhostCommand.GhostModes.NAME:
        return ranking.FirstOrDefault(r => string.Equals(r.Player.Nick, parameter, StringComparison.OrdinalIgnoreCase));
      case GetGhostCommand.GhostModes.TIME:
        return ranking.OrderBy(r => Math.Abs(r.Time - number)).FirstOrDefault();
      default:
        return null;
    }
  }

  bool Qualified(Tournament tournament, Account player)
  {
    Run best = Ranking(Qualifying(tournament.Track, tournament.Weather)).FirstOrDefault(r => r.Player == player);
    return best != null && best.Time <= tournament.Threshold;
  }

  /// <summary>"(id,place from 0,best time,open,qualified)" of the player in each tournament; place and time empty without a result.</summary>
  string RankInfo(Tournament tournament, Account player)
  {
    List<Run> ranking = Ranking("tournament " + tournament.Id);
    Run own = ranking.FirstOrDefault(r => r.Player == player);
    string place = own == null ? string.Empty : ranking.IndexOf(own).ToString(), time = own == null ? string.Empty : own.Time.ToString();
    bool open = DateTime.Now >= tournament.Start && DateTime.Now < tournament.End;
    return "(" + tournament.Id + "," + place + "," + time + "," + (open ? 1 : 0) + "," + (Qualified(tournament, player) ? 1 : 0) + ")";
  }

  /// <summary>The tournament running now, else the next one, else the last one.</summary>
  Reply StartTournament(Account player)
  {
    DateTime now = DateTime.Now;
    Tournament tournament = Tournaments.Where(t => t.End > now).OrderBy(t => t.Start).FirstOrDefault() ?? Tournaments.OrderBy(t => t.End).LastOrDefault();
    if (tournament == null)
      return Reply.Error(Code.ERROR_NOTOURNAMEND, "There is no tournament");
    List<Run> ranking = Ranking("tournament " + tournament.Id);
    Run own = ranking.FirstOrDefault(r => r.Player == player);
    int state = now < tournament.Start ? 1 : now < tournament.End ? 0 : 2;
    // title, track, host, state, the player's place (0: none), message, players, weather, id, start, end
    return new Reply().Add(tournament.Title).Add(tournament.Track.ToString()).Add(string.Empty).Add(state.ToString()).Add((ranking.IndexOf(own) + 1).ToString())
      .Add(string.Empty).Add(ranking.Count.ToString()).Add(tournament.Weather.ToString()).Add(tournament.Id.ToString())
      .Add(tournament.Start.ToString("yyyyMMddHHmmss")).Add(tournament.End.ToString("yyyyMMddHHmmss"));
  }

  /// <summary>Opens a run: its id and how long it may take, in ms; a tournament only while it runs and for the qualified.</summary>
  Reply NewGame(string competition, Account player)
  {
    DateTime now = DateTime.Now, end = now.AddMilliseconds(RunDuration);
    if (!competition.StartsWith("track "))
    {
      Tournament tournament = Tournaments.FirstOrDefault(t => competition == "tournament " + t.Id);
      if (tournament == null)
        return Reply.Error(Code.ERROR_NOTOURNAMEND, "There is no such tournament");
      if (now < tournament.Start)
        return Reply.Error(Code.ERROR_TOURNAMENTNOTSTARTED, "The tournament has not started yet");
      if (now >= tournament.End)
        return Reply.Error(Code.ERROR_TOURNAMENTOVER, "The tournament is over");
      if (!Qualified(tournament, player))
        return Reply.Error(Code.ERROR_NOTQUALIFIED, "You have not qualified for this tournament");
      if (tournament.End < end)
        end = tournament.End;
    }
    var run = new Run { Id = runs.Count + 1, Player = player, Competition = competition, End = end };
    runs.Add(run);
    return new Reply().Add(run.Id.ToString()).Add(((int)(end - now).TotalMilliseconds).ToString());
  }

  /// <summary>Stores the result of the player's open run named by its credit; answers the bonus code (for a qualifying run in time), the
  /// warnings, a note, "(place,players)" and the ids of the tournaments the player is qualified for by a qualifying run.</summary>
  Reply SendGame(Dictionary<string, string> p, Account player)
  {
    Run run = runs.FirstOrDefault(r => r.Player == player && r.Data == null && r.Id.ToString() == Get(p, "credit"));
    if (run == null)
      return Reply.Error(Code.ERROR_INVALIDCREDIT, "There is no open game with this credit");
    List<Tournament> before = Tournaments.Where(t => Qualified(t, player)).ToList();
    run.Time = int.Parse(Get(p, "time"));
    run.Data = Get(p, "data") ?? string.Empty;
    run.Late = DateTime.Now > run.End;
    List<Tournament> qualified = Tournaments.Where(t => Qualifying(t.Track, t.Weather) == run.Competition && DateTime.Now < t.End && Qualified(t, player)).ToList();
    List<Run> ranking = Ranking(run.Competition);
    var reply = new Reply().Add(run.Late || !run.Competition.StartsWith("track ") ? string.Empty : BonusCode).Add(run.Late ? "1" : "0");
    if (run.Late)
      reply.Add("The game had run out when its result came: the result is not ranked.");
    reply.Add(string.Concat(qualified.Except(before).Select(t => "You have qualified for " + t.Title + ". ")).TrimEnd());
    reply.Add("(" + (ranking.IndexOf(ranking.FirstOrDefault(r => r.Player == player)) + 1) + "," + ranking.Count + ")");
    if (qualified.Count > 0)
      reply.Add("(" + string.Join(",", qualified.Select(t => t.Id)) + ")");
    return reply;
  }
}
