/*
 * Converts between TimingType and LocalizedTimingType by member name, and builds the view model
 * for a device type by reflection. GetViewModel finds the view-model class, creates the device
 * through its parameterless constructor, initializes it with the timing type and client, and then
 * passes it to the view-model constructor. The device class therefore needs a parameterless
 * constructor, and its view-model class needs a constructor that takes the device.
 */
using SelreLin.Net.Communication;
using SelreLin.Timing;
using System;
using System.Linq;
using System.Reflection;

namespace SelreLin.Core.Timing;

public static class TimingDeviceHelpers
{
    public static LocalizedTimingType ToLocalized(this TimingType type)
    {
        // Matching goes by name, so a TimingType member X becomes LocalizedTimingType.X.
        // Enum.Parse throws if the other enum has no member with that name.
        return (LocalizedTimingType)Enum.Parse(typeof(LocalizedTimingType), type.ToString());
    }

    public static LocalizedTimingType[] ToLocalized(this TimingType[] types)
    {
        var localized = new LocalizedTimingType[types.Length];
        for (var i = 0; i < types.Length; i++)
        {
            localized[i] = ToLocalized(types[i]);
        }

        return localized;
    }

    /// <summary>
    /// Mirror of ToLocalized. It throws the same way when a name exists in only one of the two
    /// enums.
    /// </summary>
    public static TimingType FromLocalized(this LocalizedTimingType type)
    {
        return (TimingType)Enum.Parse(typeof(TimingType), type.ToString());
    }

    public static TimingDeviceVmBase GetViewModel(Type deviceType, TimingType type, IClient client)
    {
        var vmType = GetVmType(deviceType);
        if (vmType == null)
        {
            // Checked before the device is created, so a missing view model never leaves a
            // half-initialized device behind.
            throw new Exception("Device VM not found");
        }

        var device = (TimingDevice)Activator.CreateInstance(deviceType);
        device.Initialize(type, client);
        return (TimingDeviceVmBase)Activator.CreateInstance(vmType, device);
    }

    private static Type GetVmType(Type deviceType)
    {
        if (deviceType == null)
        {
            throw new ArgumentNullException(nameof(deviceType));
        }

        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            // Scans every loaded assembly for a TimingDeviceVmBase subtype whose direct base type
            // has deviceType as its first generic argument. For example, a class deriving from
            // TimingDeviceVm<MyDevice> matches MyDevice. The first match wins.
            var vmType = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(s => s.GetTypes())
                .Where(p => typeof(TimingDeviceVmBase).IsAssignableFrom(p)
                    && p.BaseType?.GetGenericArguments().FirstOrDefault() == deviceType)
                .FirstOrDefault();

            if (vmType != null)
            {
                return vmType;
            }
        }

        return null;
    }
}
