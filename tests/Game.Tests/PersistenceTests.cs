/*
 * Tests two persistence pieces: a Scheduler that runs actions once their due time has passed, and
 * FileCipher, which writes an XmlDocument in a form whose markup can't be read from the file and
 * reads it back through a decoding stream. The scheduler test moves time forward by updating the
 * scheduler's private time queue through reflection, so it doesn't have to wait.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Persistence;
using Xunit;

public class PersistenceTests
{
	[Fact]
	public void SchedulerRunsActionsWhenTheyAreDue()
	{
		var scheduler = new Scheduler();
		var ran = new List<string>();
		scheduler.Schedule(() => ran.Add("later"), 10.0);
		scheduler.Schedule(() => ran.Add("now"), 0.0);
		scheduler.Schedule(() => ran.Add("overdue"), -1.0);
		scheduler.Schedule(() => ran.Add("much later"), 30.0);
		scheduler.ScheduleRepeated(index => ran.Add("repeat " + index), -1.0, 15.0, 2);

		scheduler.Update();
		// Due times -1, -1 and 0 have passed. The two actions due at -1 run in the order they were
		// scheduled.
		Assert.Equal(new[] { "overdue", "repeat 0", "now" }, ran);
		Assert.False(scheduler.IsEmpty());

		// twenty seconds on in the scheduler's own time
		var time = (ScheduledActionQueue<double>)typeof(Scheduler).GetField("mTimeQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scheduler);
		time.Update(b.AppLog.GetTime() + 20.0);
		// Twenty seconds on, "later" (due at 10 s) and the second repeat (-1 + 15 = 14 s) run.
		// "Much later" (30 s) stays queued, which is why Clear is needed before IsEmpty holds.
		Assert.Equal(new[] { "overdue", "repeat 0", "now", "later", "repeat 1" }, ran);

		scheduler.Clear();
		Assert.True(scheduler.IsEmpty());
	}

	[Fact]
	public void FileCipherEncodesAndDecodesAFile()
	{
		var file = Path.GetTempFileName();
		var doc = new XmlDocument();
		doc.LoadXml("<Profiles CurrentProfile=\"1\"><Profile /></Profiles>");

		FileCipher.SaveXmlFile(doc, file);
		// The root element's name doesn't appear in the saved text, so the file isn't stored as
		// plain XML.
		Assert.DoesNotContain("Profiles", File.ReadAllText(file));

		var read = new XmlDocument();
		using (var stream = FileCipher.OpenStream(file))
			read.Load(new StreamReader(stream));
		Assert.Equal(doc.DocumentElement.OuterXml, read.DocumentElement.OuterXml);
	}
}
