/*
 * Keeps a linear undo history of JSON snapshot pairs, with a cursor that separates applied records
 * from redoable ones.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Engine
{
	public class RecordData
	{
		private readonly List<JToken> preJSONs;

		private readonly List<JToken> aftJSONs;

		public RecordData(List<JToken> _preJSONs, List<JToken> _aftJSONs)
		{
			preJSONs = _preJSONs;
			aftJSONs = _aftJSONs;
		}

		public List<JToken> GetPreJSONs()
		{
			return preJSONs;
		}

		public List<JToken> GetAftJSONs()
		{
			return aftJSONs;
		}
	}
	public class EngineUndo
	{
		private static EngineUndo instance;

		private List<RecordData> commands;

		/// <summary>
		/// Entries before idx are applied; entries from idx onward can be redone.
		/// </summary>
		private int idx;

		public static EngineUndo Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new EngineUndo();
					instance.SetUp();
				}
				return instance;
			}
		}

		private void SetUp()
		{
            commands = new List<RecordData>();
            idx = 0;
		}

		public void Renew()
		{
			commands.Clear();
			idx = 0;
		}

		public void Record(List<JToken> preJSONs, List<JToken> aftJSONs)
		{
			if (idx == commands.Count)
			{
				commands.Add(new RecordData(preJSONs, aftJSONs));
				idx++;
			}
			else
			{
				// Recording after undos drops the redo tail: with 3 records and idx 1, only record
				// 0 is kept, the new record is added and idx becomes 2.
				commands = commands.GetRange(0, idx);
				commands.Add(new RecordData(preJSONs, aftJSONs));
				idx++;
			}
		}

		/// <summary>
		/// Returns the before snapshot of the step being undone, or null when there is nothing to
		/// undo; Redo mirrors this with the after snapshot.
		/// </summary>
		public List<JToken> Undo()
		{
			if (idx > 0)
			{
				idx--;
				return commands[idx].GetPreJSONs();
			}
			return null;
		}

		public List<JToken> Redo()
		{
			if (idx < commands.Count)
			{
				idx++;
				return commands[idx - 1].GetAftJSONs();
			}
			return null;
		}
	}
}
