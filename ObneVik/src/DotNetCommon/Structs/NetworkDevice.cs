namespace DotNetCommon.Structs
{
	/// <summary>
	/// A paired or discovered network device as the program shows it (from the service's TNetworkDevice).
	/// </summary>
	public struct NetworkDevice
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string Ip { get; set; }
		public int Port { get; set; }
		public bool IsLiteInstalled { get; set; }
		public bool IsFavorite { get; set; }
	}
}
