// Stand-in for YoutubeLight (the "YouTube Video Player" asset): the signature scrambler, the list
// of cipher steps read from the player script.
using System.Collections.Generic;

namespace YoutubeLight
{
    /// <summary>
    /// The steps of the signature cipher, in the order the player script applies them. Each step
    /// is an operation name ("Reverse", "Slice" or "Swap") with the number argument it was called
    /// with; operation[i] goes with index[i].
    /// </summary>
    public class Scrambler
    {
        public List<string> operation = new List<string>();
        public List<int> index = new List<int>();

        public void AddFunction(string operationName, int argument)
        {
            operation.Add(operationName);
            index.Add(argument);
        }
    }
}
