/*
 * Holds one message's payload text, topic and time, fixed at construction.
 */
using System;

namespace PeltaZo.Utils.IoT.Events
{
    public class DataEvent(string data, string topic, DateTime time)
    {
        public string Data { get; } = data;

        public string Topic { get; } = topic;

        public DateTime Time { get; } = time;
    }
}
