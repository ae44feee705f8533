// Stand-in for the DeviceInfo part of Xamarin.Essentials: the served package's netstandard build
// throws for DeviceInfo off its platform builds. What it answers is set by the device stand-in.
namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static DevicePlatform Platform { get; set; } = DevicePlatform.Unknown;

        public static DeviceIdiom Idiom { get; set; } = DeviceIdiom.Unknown;
    }

    public readonly struct DevicePlatform
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public override string ToString() => name ?? "Unknown";
    }

    public readonly struct DeviceIdiom
    {
        readonly string name;

        DeviceIdiom(string name) => this.name = name;

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        public static DeviceIdiom TV { get; } = new DeviceIdiom("TV");

        public static DeviceIdiom Unknown { get; } = new DeviceIdiom("Unknown");

        public override string ToString() => name ?? "Unknown";
    }
}
