namespace Calvalin.BelroVex.Common
{
    /// <summary>
    /// Device details supplied by the platform layer.
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// Device manufacturer and model name.
        /// </summary>
        string Model { get; }

		/// <summary>
		/// Operating system name.
		/// </summary>
		string OsName { get; }

		/// <summary>
		/// Operating system version.
		/// </summary>
		string OsVersion { get; }

        /// <summary>
        /// Unique identifier of the device.
        /// </summary>
        string DeviceId { get; }
    }
}
