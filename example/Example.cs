#:project ../src/PeltaZo.Utils.IoT.Connector.csproj
using PeltaZo.Utils.IoT.Connector.Data;

// Arguments: server, topics, then a topic and a message to send.
Mqtt mqtt = new Mqtt(new() { ["server"] = args[0], ["topic"] = args[1] });
mqtt.ClientIncomming += (s, e) => Console.WriteLine($"{e.Time:T} {e.Topic}: {e.Data}");
mqtt.Send(args[2], args[3]);
Console.ReadLine();
mqtt.Dispose();
