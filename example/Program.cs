/*
 * Opens the reader on port args[0] at 9600, prints its version, serial, ID card text and sector 1,
 * then closes it; any nonzero result ends the run through Call.
 */
using System;
using System.Text;
using static funsystem;

// Reads the cards on the reader of the port given as the first argument.
byte[] data = new byte[256];
IntPtr handle = QS_Device_Open(short.Parse(args[0]), 9600);
// A zero handle becomes result 1, so a failed open exits through Call.
Call((short)(handle == IntPtr.Zero ? 1 : 0));
Call(QS_Device_Beep(handle, 100));
Console.WriteLine("version: " + Call(QS_Device_GetVer(handle, data)));
Console.WriteLine("serial: " + Call(QS_Device_ReadDeviceUid(handle, data)));
Console.WriteLine("ID card: " + Call(QS_Package_ReadIDCard(handle, data, "id.bmp")));
Console.WriteLine("sector 1: " + Call(QS_Package_ReadM1CardA(handle, 1, "FFFFFFFFFFFF", data)));
Call(QS_Device_Close(handle));

string Call(short result)
{
    if (result != 0)
    {
        QS_Assist_GetMyErrorInfo(data);
        Console.Error.WriteLine(Call(0));
        Environment.Exit(1);
    }
    return Encoding.Default.GetString(data, 0, Array.IndexOf(data, (byte)0));
}
