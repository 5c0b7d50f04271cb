/*
 * Tests Mqtt against a live broker: topic filtering and receiving its own sends, failed and good
 * logins with repeated disposal, and a missing server setting.
 */
using PeltaZo.Utils.IoT.Connector.Data;
using PeltaZo.Utils.IoT.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Xunit;

// Needs the broker of .ci/run, with the user test/secret.
public class MqttTests
{
    [Fact]
    public void SendsAndReceivesOnlyItsTopics()
    {
        using Mqtt listed = new Mqtt(new() { ["server"] = "localhost", ["topic"] = "t/a;t/b/+" });
        using Mqtt all = new Mqtt(new() { ["server"] = "localhost" });
        BlockingCollection<DataEvent> listedGot = new(), allGot = new();
        DataEvent sent = null;
        listed.ClientIncomming += (s, e) => listedGot.Add(e);
        all.ClientIncomming += (s, e) => allGot.Add(e);
        all.ClientSending += (s, e) => sent = e;

        all.Send("other", "x");
        all.Send("t/b/1", "hi");

        // ClientSending must already have fired when Send returns; otherwise sent is still null
        // and this throws.
        Assert.Equal(("hi", "t/b/1"), (sent.Data, sent.Topic));
        Assert.True(listedGot.TryTake(out DataEvent got, 5000));
        Assert.Equal(("hi", "t/b/1"), (got.Data, got.Topic));
        // The topic-less client must get its own "other" send first, so with no topic list it
        // receives every topic.
        Assert.True(allGot.TryTake(out got, 5000));
        Assert.Equal(("x", "other"), (got.Data, got.Topic));
    }

    [Fact]
    public void LogsInAndDisposes()
    {
        Dictionary<string, string> settings = new() { ["server"] = "localhost", ["user"] = "test", ["pass"] = "wrong" };
        // A refused login must make the constructor itself throw, so it connects before returning.
        Assert.ThrowsAny<Exception>(() => new Mqtt(settings));
        settings["pass"] = "secret";
        Mqtt mqtt = new Mqtt(settings);
        Assert.True(mqtt.IsConnected);
        mqtt.Dispose();
        Assert.False(mqtt.IsConnected);
        // A second Dispose must not throw.
        mqtt.Dispose();
    }

    [Fact]
    public void NeedsServer()
    {
        Assert.Throws<KeyNotFoundException>(() => new Mqtt(new()));
    }
}
