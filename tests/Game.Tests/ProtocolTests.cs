/*
 * Tests how reply fields are parsed into commands and how a request batch is edited. Replies are
 * filled field by field through AddField and then read with ReadResponse. Two tests switch
 * CurrentCulture to a culture whose number or calendar rules differ from the reply format, to show
 * that parsing doesn't follow the machine's culture.
 */
using System;
using System.Globalization;
using GameServer;
using Network;
using Xunit;

public class ProtocolTests
{
  [Fact]
  public void ReplyListsAreReadItemByItemWithTheirOptionalFields()
  {
    CultureInfo culture = CultureInfo.CurrentCulture;
    // de-AT uses a comma as its decimal separator, so reading "12.5" as 12.5 shows that parsing
    // ignores the current culture.
    CultureInfo.CurrentCulture = new CultureInfo("de-AT");
    var ranking = new GetRankingCommand(null, 3, 1, 10);
    ranking.AddField("command", "getranking");
    ranking.AddField("result", "0");
    // Field "0" holds the top list and field "1" the extra list. Each entry is in parentheses, and
    // the first entry has three optional trailing values, the last being the avatar, which the
    // second entry lacks.
    ranking.AddField("0", "(1,alice,3,12.5,AT,40,2,hat),(2,bob,1,13.25,DE)");
    ranking.AddField("1", "(7,carol,2,20,AT)");
    Assert.True(ranking.ReadResponse());
    Assert.Equal(new[] { "alice", "bob" }, ranking.TopEntries.ConvertAll(e => e.Name));
    Assert.Equal(40, ranking.TopEntries[0].Points);
    Assert.Equal("hat", ranking.TopEntries[0].Avatar);
    Assert.Equal(13.25f, ranking.TopEntries[1].Score);
    Assert.Equal(7, ranking.ExtraEntries[0].Id);

    var shortEntry = new GetRankingCommand(null, 3, 1, 10);
    shortEntry.AddField("command", "getranking");
    shortEntry.AddField("result", "0");
    shortEntry.AddField("0", "(1,alice)");
    // An entry with only an id and a name fails the whole reply.
    Assert.False(shortEntry.ReadResponse());
    CultureInfo.CurrentCulture = culture;
  }

  [Fact]
  public void TheAuthorizeCommandsLeaveABatchWhereverTheyStand()
  {
    var batch = new RequestBatch();
    batch.Add(new AuthorizeCommand("AT", "en", "alice", "p", "v", 0, 0, "", "", "", ""));
    batch.Add(new GetRankingCommand(null, 3, 1, 10));
    batch.Add(new AuthorizeCommand("AT", "en", "alice", "p", "v", 1, 0, "", "", "", ""));
    // The authorize commands sit first and last. Both must go, leaving only the ranking command at
    // index 0.
    batch.RemoveAuthorizeCommands();
    Assert.Equal(1, batch.CountCommands());
    Assert.IsType<GetRankingCommand>(batch.GetAt(0));
  }

  [Fact]
  public void ATournamentsDatesAreReadOnTheGregorianCalendarOfAnyMachine()
  {
    CultureInfo culture = CultureInfo.CurrentCulture;
    // th-TH uses the Thai Buddhist calendar by default, so a culture-dependent parse would shift
    // the year.
    CultureInfo.CurrentCulture = new CultureInfo("th-TH");
    try
    {
      var tournament = new Client.Screens.StartTournamentModeRequest(null);
      tournament.AddField("command", "starttournamentmode");
      tournament.AddField("result", "0");
      // Fields 9 and 10 hold the start and end as fourteen-digit year-to-second timestamps.
      tournament.AddField("9", "20250301120000");
      tournament.AddField("10", "20250302183000");
      Assert.True(tournament.ReadResponse());
      Assert.Equal(new DateTime(2025, 3, 1, 12, 0, 0), tournament.Result.StartDate);
      Assert.Equal(new DateTime(2025, 3, 2, 18, 30, 0), tournament.Result.EndDate);
    }
    finally
    {
      CultureInfo.CurrentCulture = culture;
    }
  }
}
