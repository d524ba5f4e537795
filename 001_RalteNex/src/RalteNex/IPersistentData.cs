using LitJson;

namespace RalteNex {
	/// <summary>
	/// Data that is saved and loaded as JSON under its own id.
	/// </summary>
	public interface IPersistentData {
		/// <summary>
		/// Name the data is stored under.
		/// </summary>
		string dataId { get; }
		/// <summary>
		/// True for data that is never stored.
		/// </summary>
		bool isLocal { get; }
		void ReadJson(JsonReader reader);
		void WriteJson(JsonWriter writer);
	}
}
