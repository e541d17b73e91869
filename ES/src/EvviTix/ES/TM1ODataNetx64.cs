/*
 * Declares two enumerations with explicit values, so each member keeps its number, and one plain
 * struct of option fields.
 */
namespace EvviTix.ES
{
	public enum AppSection
	{
		Startup = 0, 
		Config = 1, 
		Connections = 2, 
		ClientRequests = 3, 
		ClientResponses = 4, 
		ServerRequests = 5, 
		ServerResponses = 6, 
		SQL = 7, 
		Cache = 8, 
		Protocol = 9, 
		TM1Server = 10, 
		Cubes = 11, 
		Views = 12, 
		Dimensions = 13, 
		Subsets = 14, 
		Members = 15, 
		Attributes = 16, 
		Processes = 17, 
		Chores = 18, 
		Applications = 19, 
		Extracts = 20, 
		StoredProcedures = 21, 
		Subset = 22, 
		Core = 23, 
		Content = 24, 
		DataSvcHelper = 25, 
		TM1API_Pools = 26, 
		User = 27
	}

	/// <summary>
	/// Copied by value; a default instance has Top and Skip at zero and both flags false.
	/// </summary>
	public struct ESQueryOptions
	{
		public ulong Top;
		public ulong Skip;
		public bool IsPrivateSubset;
		public bool SkipValidation;
	}

	/// <summary>
	/// Values climb by one from None at 0 to Debug5 at 7.
	/// </summary>
	public enum LogLevel
	{
		None = 0, 
		Log = 1, 
		Error = 2, 
		Warning = 3, 
		Info = 4, 
		Trace = 5, 
		Debug = 6, 
		Debug5 = 7
	}
}
