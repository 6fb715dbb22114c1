/*
 * Device type enum and a service describing the running device, its operating system and the build
 * version.
 */
using System;

namespace NorreTo.PlatformServices
{
	public enum DeviceType
	{
		Unknown,
		Mobile,
		Tablet,
		Desktop
	}

	public interface IApplicationIdentityService
	{
		string DeviceDescription { get; }
		string OperatingSystem { get; }
		Version BuildVersion { get; }
        DeviceType DeviceType { get; }
	}
}
