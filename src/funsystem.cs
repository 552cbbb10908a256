/*
 * Declares bindings to functions exported by QSApi.dll for a card reader: opening and closing the
 * device, ID card reading, Mifare sector access, magnetic stripe reading and QR code reading.
 * QS_Device_Open returns an IntPtr handle, and most other calls take it as their first argument,
 * so the device must be opened first and released with QS_Device_Close afterwards. Every other
 * function returns a short status. Output byte arrays are allocated by the caller and passed with
 * no length, so each must be large enough for whatever the native side writes. Strings are
 * marshalled as ANSI, which is the DllImport default.
 */
using System;
using System.Runtime.InteropServices;
/// <summary>
/// Holds no state. No EntryPoint is given, so each member binds to the DLL export with exactly the
/// same name.
/// </summary>
class funsystem
{
    //--------------------------------------------------------------
    //获取错误信息


    [DllImport("QSApi.dll")]
    public static extern short QS_Assist_GetMyErrorInfo([Out] byte[] sdata);

    
    //--------------------------------------------------------------
    //Device 相关

    //打开设备
    //打开成功  返回设备号

    [DllImport("QSApi.dll")]
    public static extern IntPtr QS_Device_Open(short port, int baud);

    //关闭设备
  
    [DllImport("QSApi.dll")]
    public static extern short QS_Device_Close(IntPtr DeviceHandle);

    //蜂鸣器
    //发出蜂鸣声
    [DllImport("QSApi.dll")]
    public static extern short QS_Device_Beep(IntPtr DeviceHandle, ushort _Msec);

    //读取模块的序列号
    //返回读取的序列号
    [DllImport("QSApi.dll")]
    public static extern short QS_Device_ReadDeviceUid(IntPtr DeviceHandle, [Out] byte[] DeviceUid);

    //获取设备版本号
    //返回设备类型和版本号
    [DllImport("QSApi.dll")]
    public static extern short QS_Device_GetVer(IntPtr DeviceHandle, [Out] byte[] DeviceVer);

//复位天线
    //模块天线复位。
    [DllImport("QSApi.dll")]
    public static extern short QS_Device_RFReset(IntPtr DeviceHandle, short iMSecond);

    //----------------------------------------------------------------------
    //读身份证

    [DllImport("QSApi.dll")]
    public static extern short QS_Package_ReadSBCardInfo(IntPtr DeviceHandle, [Out] byte[] sdata);
    /// <summary>
    /// Same shape as QS_Package_ReadSBCardInfo: a handle plus a caller-sized output buffer that the
    /// native call fills.
    /// </summary>
    [DllImport("QSApi.dll")]
    public static extern short QS_Package_ReadSBCardHolderInfo(IntPtr DeviceHandle, [Out] byte[] sdata);

    //--------------读身份证----------------

    //获取身份证序列号

    [DllImport("QSApi.dll")]
    public static extern short QS_IDCard_ReadSNR(IntPtr DeviceHandle, [Out] byte[] sdata);

     /// <summary>
     /// Besides the output buffer, passes a file name string to the native side as an ANSI char
     /// pointer.
     /// </summary>
     [DllImport("QSApi.dll")]
    public static extern short QS_Package_ReadIDCard(IntPtr DeviceHandle, [Out] byte[] sdata, [In] string BmpFileName);


    //--------------------------------------------------------------------
    //读写卡

    //读卡
    //读取Mifare One 卡扇区  A密钥
  
    [DllImport("QSApi.dll")]
    public static extern short QS_Package_ReadM1CardA(IntPtr DeviceHandle, byte Sector, [In] string Key, [Out] byte[] sdata);

    //写卡
    //写Mifare One 卡扇区  A密钥  
     [DllImport("QSApi.dll")]
    public static extern short QS_Package_WriteM1CardA(IntPtr DeviceHandle, byte Sector, [In] string Key, [In] string sdata);

     /// <summary>
     /// The card mode goes in by value, and the native side writes the tag type back through the
     /// ref parameter.
     /// </summary>
     [DllImport("QSApi.dll")]
     public static extern short QS_MF_Request(IntPtr DeviceHandle, byte byteCardMode, ref ushort uiTagType);

     /// <summary>
     /// Fills ulCardSnr through ref. QS_MF_Select takes that same serial by value.
     /// </summary>
     [DllImport("QSApi.dll")]
     public static extern short QS_MF_Anticoll(IntPtr DeviceHandle, byte byteCardMode, ref uint ulCardSnr);

     /// <summary>
     /// Takes the serial from QS_MF_Anticoll or QS_MF_Card and writes a size byte back through
     /// ucCardSize.
     /// </summary>
     [DllImport("QSApi.dll")]
     public static extern short QS_MF_Select(IntPtr DeviceHandle, uint ulCardSnr, ref byte ucCardSize);

     /// <summary>
     /// Has the same parameter shape as QS_MF_Anticoll, so it likewise returns the card serial
     /// through ulCardSnr.
     /// </summary>
     [DllImport("QSApi.dll")]
     public static extern short QS_MF_Card(IntPtr DeviceHandle, byte byteCardMode, ref uint ulCardSnr);


    //Authentication 校验扇区的密码
     [DllImport("QSApi.dll")]
     public static extern short QS_MF_Authentication_Pass(IntPtr DeviceHandle, byte byteCardMode, byte Sector, [In] byte[] Key);
     /// <summary>
     /// The key is a string of hex digits here, while QS_MF_Authentication_Pass takes its bytes.
     /// </summary>
     [DllImport("QSApi.dll")]
     public static extern short QS_MF_Authentication_Pass_Hex(IntPtr DeviceHandle, byte byteCardMode, byte Sector, [In] string Key);

     //QS_MF_Read 读出扇区数据
     [DllImport("QSApi.dll")]
     public static extern short QS_MF_Read(IntPtr DeviceHandle, byte byteCardBlock, [Out] byte[] byteData);
     /// <summary>
     /// Same signature as QS_MF_Read: a block number in and a caller-allocated buffer out.
     /// </summary>
     [DllImport("QSApi.dll")]
    public static extern short QS_MF_Read_Hex(IntPtr DeviceHandle, byte byteCardBlock, [Out] byte[] byteData);

    //QS_MF_Write 写入扇区数据
    [DllImport("QSApi.dll")]
    public static extern short QS_MF_Write(IntPtr DeviceHandle, byte byteCardBlock, [In] byte[] byteData);
    /// <summary>
    /// Unlike QS_MF_Write, the block data is passed as a string. Strings are input-only by default,
    /// so the missing [In] changes nothing.
    /// </summary>
    [DllImport("QSApi.dll")]
    public static extern short QS_MF_Write_Hex(IntPtr DeviceHandle, byte byteCardBlock, string sData);


    //-------------------------------------------------------------------------------------------
    //各种指令的执行
     [DllImport("QSApi.dll")]
    public static extern short QS_Package_No(IntPtr DeviceHandle,  [In] short MyType, [In] short MyInData1, [In] byte[] MyInData2, [Out] byte[] MyOutdata);

    

    //声音功能
    [DllImport("QSApi.dll")]
    public static extern short QS_P3_PlayVoice(IntPtr DeviceHandle, byte bVoiceType);

    //磁条卡读卡

    //启动读卡
    [DllImport("QSApi.dll")]
    public static extern short QS_MagCard_Start(IntPtr DeviceHandle);

    /// <summary>
    /// Each track has its own ref length and output buffer. Because the lengths are ref, whatever
    /// the caller stores in them is visible to the native side before it writes them back. It is
    /// called between QS_MagCard_Start and QS_MagCard_Stop.
    /// </summary>
    [DllImport("QSApi.dll")]
    public static extern short QS_MagCard_GetData(IntPtr DeviceHandle, ref short iT1Len, [Out] byte[] bT1Data, ref short iT2Len, [Out] byte[] bT2Data, ref short iT3Len, [Out] byte[] bT3Data);

    //停止读卡,停止后，不返回任何数据
    [DllImport("QSApi.dll")]
    public static extern short QS_MagCard_Stop(IntPtr DeviceHandle);

    //二维码读卡
    
     [DllImport("QSApi.dll")]
    public static extern short QS_P3_QRCode_Start(IntPtr DeviceHandle);

     /// <summary>
     /// Mirrors the magnetic stripe pattern with a single ref length and buffer, called after
     /// QS_P3_QRCode_Start.
     /// </summary>
     [DllImport("QSApi.dll")]
     public static extern short QS_P3_QRCode_GetData(IntPtr DeviceHandle, ref short iCodeLen, [Out] byte[] bCodeData);

     /// <summary>
     /// Ends the read session begun by QS_P3_QRCode_Start.
     /// </summary>
     [DllImport("QSApi.dll")]
     public static extern short QS_P3_QRCode_Stop(IntPtr DeviceHandle);

     /// <summary>
     /// Non-P3 counterpart of QS_P3_QRCode_Start, with an identical signature.
     /// </summary>
     [DllImport("QSApi.dll")]
     public static extern short QS_QRCode_Start(IntPtr DeviceHandle);

     /// <summary>
     /// Same parameters as QS_P3_QRCode_GetData, used after QS_QRCode_Start.
     /// </summary>
     [DllImport("QSApi.dll")]
     public static extern short QS_QRCode_GetData(IntPtr DeviceHandle, ref short iCodeLen, [Out] byte[] bCodeData);

     /// <summary>
     /// Ends the session begun by QS_QRCode_Start.
     /// </summary>
     [DllImport("QSApi.dll")]
     public static extern short QS_QRCode_Stop(IntPtr DeviceHandle);


     //读二维码,需要放入二维码，有返回
     [DllImport("QSApi.dll")]
     public static extern short QS_ReadQRCode(IntPtr DeviceHandle, [Out] byte[] bCodeData, byte TimeOut);

    //----------------------------------------------------------------------------------
    //DLL相关
    //---------------------------------------------------------------------------------

    //读卡
    [DllImport("QSApi.dll")]
    public static extern short iReadCardBas(short iType, [Out] byte[] pOutInfo);

    /// <summary>
    /// Like iReadCardBas, takes no device handle, so it does not depend on QS_Device_Open.
    /// </summary>
    [DllImport("QSApi.dll")]
    public static extern short iReadSFZ([Out] byte[] pOutInfo);
}
