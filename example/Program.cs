/*
 * Round-trips a Player through DeBinary serialization in memory and prints the restored fields. It
 * then drives a three-step coroutine by calling Manager.Update in a loop until the coroutine
 * reports done, printing each step and then a finish message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Example
{
    public class Player
    {
        public string name;
        public int level;
        public double score;
        public List<int> items;
    }

    public static class Program
    {
        static IEnumerator Steps()
        {
            for (int i = 1; i <= 3; i++)
            {
                Console.WriteLine("coroutine step " + i);
                yield return null;
            }
        }

        public static void Main()
        {
            var player = new Player { name = "Ann", level = 7, score = 12.5, items = new List<int> { 1, 2, 3 } };
            var stream = new MemoryStream();
            DeBinary.Serializer.Serialize(player, new BinaryWriter(stream));
            // Rewinds the stream so deserialization reads from the first byte written; without it
            // the reader would start at the end of the data.
            stream.Position = 0;
            Player back = DeBinary.Deserializer.Deserialize<Player>(new BinaryReader(stream));
            Console.WriteLine("deserialized: " + back.name + ", level " + back.level + ", score " + back.score
                              + ", items " + string.Join(",", back.items));

            var manager = new Util.Coroutine.Manager();
            Util.Coroutine c = manager.StartCoroutine(Steps());
            // The handler is added after StartCoroutine but before any Update, so it is already
            // registered when the coroutine finishes.
            c.onFinish.Add(() => Console.WriteLine("coroutine finished"));
            // The coroutine advances only inside Update, so this loop keeps calling it until done
            // is set.
            while (!c.done)
            {
                manager.Update();
            }
        }
    }
}
