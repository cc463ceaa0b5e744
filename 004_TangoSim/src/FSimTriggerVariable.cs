/*
 * A named integer held by the trigger manager, saved and loaded as its name followed by its value.
 */
using BXPCoreUtil;
namespace TangoSim {
	[SaveVersion(0)]
	public class FSimTriggerVariable : ISaveRef {
		public string Name { get; protected set; }
		public int Value { get; protected set; }

		public FSimTriggerVariable() {
		}

		public void Init() {
			Name = "";
			Value = 0;
		}

		public void SetData(string name, int value) {
			Name = name;
			Value = value;
		}

		public void SetValue(int value) {
			Value = value;
		}

		public void SaveInternal(FSavegameWriter writer) {
			writer.Write(Name);
			writer.Write(Value);
		}

		/// <summary>
		/// Must read in the same order SaveInternal writes: name first, then value.
		/// </summary>
		public void LoadInternal(FSavegameReader reader) {
			Name = reader.ReadString();
			Value = reader.ReadInt();
		}
	}
}
