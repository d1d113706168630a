using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Network;
using Xunit;

/// <summary>The mux connection and the WWW transport, which the game creates neither of, against the game
/// server stand-in on a free loopback port.</summary>
public class MuxTests : IDisposable
{
  class Owner : State
  {
    public readonly List<object> Events = new List<object>();

    public override void OnEvent(object evt, ref bool consumed)
    {
      Events.Add(evt);
    }
  }

  readonly Server server = new Server(0);
  /// <summary>
  /// One owner, got through State.GetState, receives the events of every connection in a test.
  /// Connect clears its list first.
  /// </summary>
  readonly Owner owner = State.GetState<Owner>();

  public MuxTests()
  {
    server.Start();
  }

  public void Dispose()
  {
    server.Stop();
  }

  static void Until(Func<bool> condition, ScriptConnectionWww connection = null)
  {
    // At most 1000 polls of 10 ms each, about ten seconds. On timeout it returns without failing,
    // and the caller's assertions report the problem.
    for (int i = 0; i < 1000 && !condition(); i++)
    {
      if (connection != null)
        connection.Update();
      Thread.Sleep(10);
    }
  }

  /// <summary>A mux connection to the server, opened; the owner's events begin with its opening.</summary>
  ScriptConnectionWww Connect()
  {
    owner.Events.Clear();
    var connection = new ScriptConnectionWww(owner);
    connection.Open("127.0.0.1:" + server.Port, 0, 0, null, null);
    Until(() => connection.Status() == ConnectionState.CONNECTED, connection);
    return connection;
  }

  [Fact]
  public void MuxCarriesRequestsOfEveryLengthToTheServerAndTheAnswersBack()
  {
    ScriptConnectionWww connection = Connect();
    Assert.IsType<ConnectionOpenedEvent>(Assert.Single(owner.Events));

    // 34, 35 and 36 bytes: the last group of the payload has one, two or three bytes
    string[] nicks = { "Jörg", "Jörgl", "Jörgli" };
    // Each nick is registered twice. The first three answers succeed, and the repeats return
    // ERROR_REG_NICKNAMEEXISTS naming the nick, which also shows that answers come back in the
    // order sent.
    foreach (string nick in nicks.Concat(nicks))
      connection.Send("command=register&nick=" + nick + "&pass=x");
    var answers = new List<string>();
    // Receive returns null while no packet is waiting, so answers are collected until there are
    // six.
    Until(() => { byte[] packet = connection.Receive(); if (packet != null) answers.Add(Encoding.UTF8.GetString(packet)); return answers.Count == 6; }, connection);
    Assert.Equal(Enumerable.Repeat("command=register&result=0", 3), answers.Take(3));
    Assert.Equal(nicks.Select(nick => "command=register&result=" + (int)Command.ErrorCodes.ERROR_REG_NICKNAMEEXISTS + "&0=Nickname " + nick + " is already taken"), answers.Skip(3));

    connection.Close();
    Until(() => connection.Status() == ConnectionState.DISCONNECTED, connection);
    // A close from the client side ends with a DisconnectedEvent marked as a clean close.
    Assert.True(Assert.IsType<DisconnectedEvent>(owner.Events.Last()).CleanClose);

    // The same connection object is opened again after its close. With the server stopped, the
    // attempt ends DISCONNECTED and raises a ConnectionFailedEvent.
    server.Stop();
    connection.Open("127.0.0.1:" + server.Port, 0, 0, null, null);
    Until(() => connection.Status() == ConnectionState.DISCONNECTED, connection);
    Assert.IsType<ConnectionFailedEvent>(owner.Events.Last());
  }

  [Fact]
  public void ASessionTheServerClosedEndsTheConnectionOnceThoughTheSendAndTheReceiveBothAnswerClose()
  {
    ScriptConnectionWww connection = Connect();
    // This GET to the server's mux path closes the session on the server side before the client
    // sends anything.
    var close = new UnityEngine.WWW("http://127.0.0.1:" + server.Port + "/mux?close&1");
    Until(() => close.isDone);

    connection.Send("command=register&nick=alice&pass=x");
    connection.Update();
    // The two updates half a second apart let both the send and the receive come back with the
    // close. The connection must still raise exactly one DisconnectedEvent.
    Thread.Sleep(500);
    connection.Update();
    Assert.Equal(ConnectionState.DISCONNECTED, connection.Status());
    Assert.Single(owner.Events.OfType<DisconnectedEvent>());
  }

  [Fact]
  public void MuxCipherDecodesWhatItEncodedForThatSequenceOnly()
  {
    var cipher = new b.MuxCipher("key1", Encoding.ASCII.GetBytes("secret"));
    byte[] packet = Encoding.ASCII.GetBytes(new string('x', 70));
    // An encoding keeps the packet's length and changes with the sequence number. Decoding gives
    // the packet back only with the same sequence and the same key bytes.
    byte[] sent = cipher.Encode(packet, 3);
    Assert.Equal(packet.Length, sent.Length);
    Assert.NotEqual(packet, sent);
    Assert.NotEqual(sent, cipher.Encode(packet, 4));
    Assert.Equal(packet, cipher.Decode(sent, 3));
    Assert.NotEqual(packet, new b.MuxCipher("key1", Encoding.ASCII.GetBytes("other")).Decode(sent, 3));
  }

  /// <summary>The answer to the transport's request (a POST of the body, or a GET), which ends without an error.</summary>
  static string Answer(HttpRequest transport, string url, string body = null)
  {
    transport.Start(url, body == null ? null : Encoding.UTF8.GetBytes(body));
    // IsDone is passed as the condition and no connection is pumped, so the transport must finish
    // without Update calls.
    Until(transport.IsDone);
    Assert.Null(transport.Error());
    return Encoding.UTF8.GetString(transport.Bytes());
  }

  [Fact]
  public void WwwTransportPostsARequestAndReportsAnUnreachableServer()
  {
    var transport = new WwwTransport();
    Assert.Equal("command=register&result=0", Answer(transport, "http://127.0.0.1:" + server.Port + "/game", "command=register&nick=alice&pass=x"));

    server.Stop();
    transport.Start("http://127.0.0.1:" + server.Port + "/game");
    Until(transport.IsDone);
    // Once the server is stopped, the request to the same port ends with Error() set.
    Assert.NotNull(transport.Error());
  }

  [Fact]
  public void TheGamesSocketTransportPostsToAHostByNameAndReadsAHeaderSentTwice()
  {
    // The host is given by name here, so the transport has to resolve localhost itself.
    Assert.Equal("command=register&result=0", Answer(new SocketWwwTransport(), "http://localhost:" + server.Port + "/game", "command=register&nick=alice&pass=x"));

    var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
    listener.Start();
    // A one-shot listener reads the request once, up to 4096 bytes, ignores its content, and
    // answers with two Set-Cookie headers. The transport must still return the 2-byte body "ok"
    // set by Content-Length.
    System.Threading.Tasks.Task.Run(() =>
    {
      using (var client = listener.AcceptTcpClient())
      {
        client.GetStream().Read(new byte[4096], 0, 4096);
        client.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nSet-Cookie: a=1\r\nSet-Cookie: b=2\r\nContent-Length: 2\r\n\r\nok"));
      }
    });
    Assert.Equal("ok", Answer(new SocketWwwTransport(), "http://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port + "/"));
    listener.Stop();
  }
}
