/// <summary>
/// Requests Bluetooth permission, returning a bool, and flags whether Android 11-and-below checks
/// apply.
/// </summary>
public interface IBluetoothPermissionRequestor
{
    bool RequestBluetoothPermission();
    bool EnforceAndroidElevenAndBelowBluetoothChecking { get; }
}
