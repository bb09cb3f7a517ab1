/*
 * Runs a master-side link conversation with a relay over a direct or modem serial line, a plain or
 * TLS LAN socket, or a LAN link whose frames carry a 10-byte prefix, and moves configuration files
 * to and from the relay. An open call chooses the port, then Identifica resets the link, reads the
 * model identifier, answers password prompts and checks the profile checksum. Files travel as
 * numbered ASDU segments: GenASDUTX is built and written into txBuffer, and replies land in
 * rxBuffer and are unpacked into GenASDURX. The fcb bit, lastmsg and intento are shared state, so
 * exchanges must run one at a time. Progress and log text flow out through CommsDetail, CommsLog
 * and the ProgressChanged event.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading; 
using System.Threading.Tasks;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Linq;
using System.Globalization;
using System.Text.RegularExpressions;

using CYMEMEX.Common.CommsPortManager;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using CYMEMEX.Common.CommsMgr;

using ICSharpCode.SharpZipLib.Zip;
using ConfigToolCommons;

using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.ConversionFunctions;
using Cymemex.Common.Infrastructure.Services.Compression;

namespace Procome
{
    /// <summary>
    /// Extends GenericProtocolCYMEMEX with frame building, retries, segmentation and authentication
    /// for one device address. The port object is held in puerto until CerrarSesion or
    /// OnFileTransferCompleted closes it.
    /// </summary>
    public class PROCOMEManager: GenericProtocolCYMEMEX
    {
        /// <summary>
        /// Outcome of a request/response exchange. Only ok means a reply arrived and, where
        /// checked, matched the expected ASDU. asduKO, cotKO, vsqKO, funKO and infKO name the first
        /// header field that differed. nak marks a short negative reply, msgnumKO a segment out of
        /// sequence on a retry, and errcomms is the starting value when no usable frame came back.
        /// </summary>
        enum SalidaSNDCFMREQRSP
        {
            errcomms	= 0x00,
            asduKO		= 0x01,
            cotKO		= 0x02,
            ok			= 0x03,
            vsqKO		= 0x04,
            infKO		= 0x05,
            funKO		= 0x06,
            nak			= 0x07,
            msgnumKO	= 0x08,
            exception	= 0x09
        }

        /// <summary>
        /// Types of frames defined in the IEDs
        /// </summary>
        enum TipoTramaPROCOME
        {
            /// <summary>
            /// Result of TestFrame: a fully checked short frame, a fully checked long frame, or
            /// anything else, including a wrong address, checksum or end byte.
            /// </summary>
            INVALID_FRAME		= 0x00,
            VALID_SHORTFRAME	= 0x01,
            VALID_LONGFRAME		= 0x02
        }

        /// <summary>
        /// Sizes txBuffer and rxBuffer to the largest long frame. 246 file bytes plus one
        /// message-number byte give 247 data bytes. Then L = 247 + 8 = 255, the most a length byte
        /// can hold, and L + 6 = 261 bytes go on the wire.
        /// </summary>
        private const int MAX_BUF_LENGTH			= 261;						// Max PROCOMICO frame length
        /// <summary>
        /// Used by OpenCommsPort for the ZIVSCU LAN mode. Its received frames start after a 10-byte
        /// prefix (see TestFinFrameWithSCULANHeader), so both buffers grow by 10.
        /// </summary>
        private const int MAX_BUF_LENGTH_ZIVSCU_LAN	= MAX_BUF_LENGTH + 10;		// Max PROCOMICO frame length for ZIVSCU over LAN (TCP)
        private const byte START_LONGFRAME			= 0x68;						//Long frame
        private const byte START_SHORTFRAME			= 0x10;						//Short frame
        private const byte END_FRAME				= 0x16;						//End of the frame
        /// <summary>
        /// Short frame layout: start 0x10, control, address, checksum of control plus address, end
        /// 0x16.
        /// </summary>
        private const int SHORT_FRAME_LENGTH		= 5;						// Length of short frames
        /// <summary>
        /// Difference between the length byte L of a long frame and its ASDU data length. It covers
        /// control, address and the six ASDU header bytes (type, VSQ, COT, common address, FUN,
        /// INF). Two data bytes give L = 10.
        /// </summary>
        private const int LONG_FRAME_HEADER_PLUS_TAIL_LENGTH	= 8;			//Control + address + ASDU header (6) = 8
        /// <summary>
        /// Bytes of a long frame outside the L counted bytes: start, L, L, start, checksum and end.
        /// The whole frame is therefore L + 6 bytes, so L = 10 means 16 bytes.
        /// </summary>
        private const int LONG_HEADER_PLUS_TAIL_LENGTH_NO_C_NO_ADD	= 6;		// Start + length x2 + start + checksum + tail = 6
        private const int SINGLECHAR_FRAME			= 0xE5;
        private const int LONG_OCO					= 0x01;
        /// <summary>
        /// Largest file chunk CreaMsjFichero puts into one segment; see MAX_BUF_LENGTH for why it
        /// fits.
        /// </summary>
        private const int LONG_MAX_MSG				= 246;
        /// <summary>
        /// Fixed field widths for the password-only ASDU 116 (8 bytes) and the user-plus-password
        /// ASDU 216 (32 + 32 bytes). LG_PASSWD_PROCOME also serves as the first padding byte in
        /// SendPasswordIfRequested, where 32 equals 0x20.
        /// </summary>
        private const int LG_CLAVE_PROCOME			= 8;
        private const int LG_USER_PROCOME			= 32;
        private const int LG_PASSWD_PROCOME			= 32;

        #region Public Variables
        // Communication parameters
        public string ipAddress;
        /// <summary>
        /// TCP port for the LAN modes, passed with ipAddress and isTLS to the socket classes in
        /// OpenCommsLAN and OpenCommsLANSCU.
        /// </summary>
        public ushort LanPort;
        public bool isTLS;
        /// <summary>
        /// Identifier the device must report. IsValidIdentifier compares the cleaned reply with it
        /// exactly, and a mismatch makes Identifica return 1.
        /// </summary>
        public string				currentIEdIdentifier;
        /// <value> Property retries </value>
        /// <summary>
        /// Number of retries defined for sending the transparent frame
        /// </summary>
        public int					retries;
        public ushort				linkAddress;
        #endregion

        /// <summary>
        /// Attempt counter shared by SendConfirm, RequestRespond, SendResetLink and
        /// RequestStatusLink. The transmit and receive helpers pass intento + 1 to fShowCommStatus,
        /// so it must hold the current attempt while they run.
        /// </summary>
        private int					intento;
        /// <summary>
        /// Frame count bit, kept at its wire position 0x20. SendResetLink sets it to 0x20 and every
        /// accepted reply flips it with ^= 0x20. RellenaTramaV and RellenaTramaF OR it into any
        /// control byte that has bit 0x10 set, so a missed flip changes the bit carried by the next
        /// request.
        /// </summary>
        private byte				fcb;
        /// <summary>
        /// Set by SendConfirm when a positive confirmation carries the DFC bit; nothing in this
        /// class clears it.
        /// </summary>
        private bool				dfc;
        /// <summary>
        /// CRC16 values accepted as profile checksums. IsValidVersion requires the relay's value to
        /// appear here, so an empty list rejects every device.
        /// </summary>
        private List<ushort>		compatibleChecksums;
        public ushort				address;
        /// <value> Property password </value>
        public string				password;
        public string				user;
        public string				Telephone { get; set; }
        public string				ModemCmds { get; set; }
        public GenericPortCYMEMEX		puerto;
        public bool					EsComprimido;

        /// <summary>
        /// TX holds the header and data of the next long frame and is read by RellenaTramaV. RX is
        /// overwritten by ExtraerASDURX on every accepted long frame, so callers must read it
        /// before the next exchange.
        /// </summary>
        private ASDU				GenASDUTX, GenASDURX;
        /// <summary>
        /// Single shared frame buffers. OpenCommsPort reallocates them at MAX_BUF_LENGTH_ZIVSCU_LAN
        /// for the ZIVSCU mode.
        /// </summary>
        private byte[]				txBuffer;
        private byte[]				rxBuffer;
        /// <summary>
        /// Passed to CreateFT1_2F when building the class-1 request. The short frame actually sent
        /// by TransmitFrameF takes its address from address.
        /// </summary>
        private byte				serverPhysicalAddress;

        /// <summary>
        /// Inter-frame timeout handed to the port constructors. The serial open paths raise it to
        /// at least toutK / BaudRate.
        /// </summary>
        private ushort				timeoutFramesMs;
        public ushort TimeoutFramesMs {
            get { return timeoutFramesMs; }
            set { timeoutFramesMs = value; }
        }

        private string		_commsDetail;
        private string		_commsLog;
        private double		_commsProgress;
        private ushort		_lastErrorCode;
        private string		_lastError;

        
        /// <summary>
        /// Low seven bits of the first data byte of the last accepted segment.
        /// procome_30s_peticion_datos_mono_multi_mensaje uses it to drop a repeated segment, and
        /// RequestRespond uses it to check the sequence on a retry. Both request paths reset it to
        /// 0 before a new transfer.
        /// </summary>
        private int			lastmsg;

        //Serial Port Parameters
        private SerialPortCYMEMEX	serialPort;

        /// <summary>
        /// Selects the transport in OpenCommsPort, where the recognised strings are listed; null
        /// falls back to a direct serial line.
        /// </summary>
        public string			CommsType;
        public string PortName;
        public Parity			Parity;
        public StopBits			BitsStop;
        public int DataBits;
        public int BaudRate;
        /// <summary>
        /// Divided by BaudRate to get minimum timeouts in milliseconds. At 9600 baud, with integer
        /// division, the modem value gives 39150000 / 9600 = 4078 and the direct value 3915000 /
        /// 9600 = 407.
        /// </summary>
        private const int toutK_modem = 39150000;
        private const int toutK_direct = 3915000;
        /// <summary>
        /// Milliseconds to sleep between attempts in RequestRespond and SNDCFMREQRSP.
        /// </summary>
        public ushort TimeBtwRetries{ get; set; }
        /// <summary>
        /// Base port timeout in milliseconds. RequestRespond multiplies puerto.Timeout by retries
        /// to bound how long NAK replies are retried.
        /// </summary>
        public ushort Timeout { get; set; }

        
        /// <value> Property CommsDetail </value>
        public string CommsDetail {
            get { return _commsDetail; }
            set { _commsDetail = value; }
        }

        /// <value> Property CommsLog </value>
        public string CommsLog {
            get { return _commsLog; }
            set { _commsLog = value; }
        }

        /// <value> Property CommsProgress </value>
        public double CommsProgress {
            get { return _commsProgress; }
            set { _commsProgress = value; }
        }

        /// <value> Property LastErrorCode </value>
        public ushort LastErrorCode {
            get { return _lastErrorCode; }
            set { _lastErrorCode = value; }
        }

        /// <value> Property LastError </value>
        public string LastError {
            get { return _lastError; }
            set { _lastError = value; }
        }

        /// <summary>
        /// ProgressChanged is raised both through OnProgressChanged, which checks for subscribers,
        /// and directly in several methods.
        /// </summary>
        public event EventHandler ProgressChanged;
        public event EventHandler FileTransferStarted;
        public event EventHandler FileTransferCompleted;
        /// <summary>
        /// Log file written by CYMEMEX_Log.SaveToLogFile at the end of each connect-and-transfer
        /// call.
        /// </summary>
        public static readonly string ProcomeLogPath = GlobalVariables.LocalAppDataTempFolder + "\\PROCOME\\Comms.log";
        /// <summary>
        /// Model identifier read from the device by Identifica during the last open; each open
        /// attempt clears it first.
        /// </summary>
        public string deviceModelId = String.Empty;

        /// <summary>
        /// Allocates the frame buffers at the serial size and the empty ASDU holders. The public
        /// constructor chains here, so the buffers exist before any open call.
        /// </summary>
        private PROCOMEManager() {
            GenASDURX = new ASDU();
            GenASDUTX = new ASDU();
            txBuffer = new byte[MAX_BUF_LENGTH];
            rxBuffer = new byte[MAX_BUF_LENGTH];
            compatibleChecksums = new List<ushort>();
        }


        /// <summary>
        /// Routes the base-class trace delegates to UpdateLog and AddToLogFile and uses
        /// deviceAddress for every address field. Each model checksum string is read as hex after
        /// an optional 0x or 0X prefix, so "0x1A2B" becomes 6699. Strings that fail to parse are
        /// logged and skipped instead of stopping construction.
        /// </summary>
        public PROCOMEManager(byte deviceAddress, string username, string password, List<string> modelChecksums) : this() {
            fWriteScreenSup = UpdateLog;
            DelegadoTrazasFichero = AddToLogFile;
            serverPhysicalAddress	= deviceAddress;
            address = deviceAddress;
            linkAddress				= deviceAddress;
            this.password			= password;
            this.user					= username;
            compatibleChecksums = new List<ushort>();
            foreach(var crcString in modelChecksums) {
                ushort crc16value = 0;
                if(UInt16.TryParse(crcString.Replace("0x","").Replace("0X",""), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out crc16value)) {
                    compatibleChecksums.Add(crc16value);
                } else {
                    UpdateLog("{0}", UITextLookupConverter.Traduccion("Invalid compatible checksum format") + ": " + crcString);
                }
            }
        }

        /// <summary>
        /// Returns 0 when the device identified itself, accepted the credentials and reported a
        /// compatible profile checksum. Returns 1 when the identifier or the checksum did not
        /// match. Returns 2 for link failures, a rejected password, or an identifier that was
        /// accepted but empty. The link reset must come first because it sets fcb to its starting
        /// value.
        /// </summary>
        public uint Identifica(ref string modelId) {
            uint retVal = 2;
            bool allOk = false;
            string replyMsg = String.Empty;
            byte Control = 0;
            bool validIdentifier = false;
            LastError = String.Empty;
            if((allOk = SendResetLink())){
                UpdateProgressBar(UITextLookupConverter.Traduccion("Relay Identification request"), 2);
                
                // Reads class-1 data until a reply's control byte no longer has the ACD bit set or
                // a request fails. modelId and validIdentifier keep the values from the last reply
                // that passed the ASDU 5 check.
                do {
                    AddToLogFile("Relay Identification request");
                    allOk = RequestData_Class1() == SalidaSNDCFMREQRSP.ok;
                    if(allOk) {
                        // rxBuffer[4] is the control byte of the long frame just received. A
                        // failed request leaves the previous value, but allOk ends the loop then
                        // anyway.
                        Control = rxBuffer[4];
                        if(CompruebaEASDU(5) == SalidaSNDCFMREQRSP.ok) {
                            modelId = Encoding.Default.GetString(GenASDURX.Datos,0,GenASDURX.u8LongDatos).Trim();
                            validIdentifier = IsValidIdentifier(modelId);
                        }
                    }
                } while(Control.IsBitSet(PROCOMEConstants.controlBitPosDicco["ACD"]) && allOk != false);
                // Credentials are sent only after the identifier matched. Otherwise the result is
                // 1 and LastError already holds the mismatch text.
                if(validIdentifier) {
                    allOk = SendPasswordIfRequested();
                } else {
                    allOk = false;
                    retVal = 1;
                }
            }

            if(allOk == false) {
                UpdateLog("{0}", LastError);
            } else {
                if(string.IsNullOrEmpty(modelId)) {
                    UpdateLog("{0}", UITextLookupConverter.Traduccion("The relay didnot send the identifier"));
                } else if(IsValidVersion() == false) {
                    UpdateLog("{0}", LastError);
                    retVal = 1;
                } else {
                    retVal = 0;
                }
                UpdateProgressBar(modelId, 4);
            }
            return retVal;
        }

        /// <summary>
        /// Sends the Password and if required the User if the IED requests it.
        /// </summary>
        /// <returns></returns>
        private bool SendPasswordIfRequested() {
            // The local intento shadows the field of the same name and counts password prompts,
            // not link retries. Each pass polls class-1 data: ASDU 116 asks for the 8-byte
            // password, ASDU 216 for user and password, and any other reply ends the loop with
            // success. The first ASDU 116 answer pads with 32 (0x20) and later answers pad with
            // 0x00. A four-byte password is therefore followed by four 0x20 bytes the first time
            // and four 0x00 bytes after that.
            int intento = 0;
            byte fillingChar = LG_PASSWD_PROCOME;
            bool peticionClave;
            SalidaSNDCFMREQRSP retVal;
            do {
                peticionClave = false;
                retVal = RequestData_Class1();
                if(retVal == SalidaSNDCFMREQRSP.ok) {
                    intento++;
                    if(GenASDURX.u8nASDU == 116) {
                        peticionClave = true;
                        if(Comprueba(116, -1) == SalidaSNDCFMREQRSP.ok) { //nASDU=116, exp=Control de Acceso Clave
                            AddToLogFile("Password requested");
                            if(intento > 1) { fillingChar = 0x00; }
                            BuildPasswordTxASDU(fillingChar);
                            // A third prompt fails even when the confirm succeeds, which caps the
                            // answers at three.
                            if(!SendConfirm() || intento > 2) {
                                UpdateLog("{0}", UITextLookupConverter.Traduccion("Invalid password"));
                                OnProgressChanged();
                                return false;
                            }
                                
                        }
                    }
                    if (GenASDURX.u8nASDU == 216) {
                        peticionClave = true;
                        if(Comprueba(216, -1) == SalidaSNDCFMREQRSP.ok) { //nASDU=216, exp=Control de Acceso Usuario y Clave
                            AddToLogFile ("Password requested");
                            // ASDU 216 always pads with 0x00, whatever the attempt.
                            fillingChar = 0x00;
                            BuildUserPasswordTxASDU(fillingChar);
                            if(!SendConfirm() || intento > 2) {
                                UpdateLog("{0}", UITextLookupConverter.Traduccion("Invalid user/password"));
                                OnProgressChanged();
                                return false;
                            }   
                        }
                    }
                }
            } while(retVal == SalidaSNDCFMREQRSP.ok && peticionClave == true && intento < 3);
            // Reaching here with peticionClave still true means the device was still prompting
            // after three answers.
            if(peticionClave) {
                UpdateLog("{0}", UITextLookupConverter.Traduccion("Invalid user/password"));
                return false;
            }
                
            return true;
        }

        /// <summary>
        /// Send or Request a list of files from the relay given their int types
        /// </summary>
        /// <param name="filesToTX">List of filePaths with their associated int type</param>
        /// <param name="iedModel">IED Model number just in case we are downloading configuration from the IED since we need to know it to set the CFP extension</param>
        public void ConnectAndTransmit(List<ProcomeFileInfo> filesToTX, string iedModel) {
            // Opens the port, which also identifies and authenticates the device, then sends each
            // file in list order. A failed file is logged and the next one is still tried. The
            // finally block always saves the log, closes the port and raises ProgressChanged and
            // FileTransferCompleted, even when the open failed.
            ProgressPercentage = 0.0;
            try {
                if(OpenCommsPort()) {
                    // Installs the default end-of-frame test only when the port has none. The
                    // serial paths and ZIVSCU set their own; the plain LAN socket does not.
                    if(puerto.DelegadoTestFinFrame == null) {
                        puerto.DelegadoTestFinFrame =
                            TestFinFrame;
                    }
                    foreach(var fileToTX in filesToTX) {
                        FileTransferStarted(this, null);
                        // Dispatch by type. None, a negative value or 11 means a packed
                        // configuration file (11 matches the 0x0b INF used for its binary part).
                        // 20 means a CID file. Any other value is sent raw with that value as INF.
                        var ok = false;
                        //Configuration
                        if(fileToTX.FileType == null || fileToTX.FileType.Value < 0 || fileToTX.FileType.Value == 11) {
                            ok = SendConfiguration(fileToTX.FilePath, iedModel, null);
                        } else if(fileToTX.FileType == 20) {
                            ok = SendCID(fileToTX.FilePath);
                        } else
                            ok = SendFile(fileToTX.FilePath, fileToTX.FileType.Value);
                        if(ok) {
                            UpdateLog("{0}", UITextLookupConverter.Traduccion("Configuration sent and activated"));
                        } else {
                            UpdateLog("{0}", UITextLookupConverter.Traduccion("Configuration could not be sent to the relay"));
                        }
                    }
                }
            } catch(Exception ex) {
                UpdateLog("{0}", "Exception" + ":" + ex.Message);
            } finally {
                CommsDetail = UITextLookupConverter.Traduccion("Closing connection");
                CommsLog = UITextLookupConverter.Traduccion("Connection Closed");
                CYMEMEX_Log.SaveToLogFile(ProcomeLogPath);
                CerrarSesion();
                ProgressChanged(this, null);
                FileTransferCompleted(this, null);
            }
        }

        /// <summary>
        /// Connect to the Relay and Request Config/CFG Files. Save them to Disk
        /// </summary>
        public void ConnectAndRequestConfig(List<ProcomeFileInfo> filesToRX, string iedModel) {
            // Same connection handling as ConnectAndTransmit, but fetches each file instead. Type
            // 20 goes through RequestCID, which saves its own output. Other types receive a zip
            // archive from RequestConfiguration, write it to a temp file and extract entry
            // temp_1.dat to a .cfp path built from the device's configuration name.
            ProgressPercentage = 0.0;
            string fileName = String.Empty;
            try {
                if(OpenCommsPort()) {                    
                    if(puerto.DelegadoTestFinFrame == null) {
                        puerto.DelegadoTestFinFrame =
                            TestFinFrame;
                    }
                    foreach(var fileToRX in filesToRX) {
                        byte[] receivedFile = null;
                        FileTransferStarted(this, null);
                        // Provisional total used only for progress.
                        // procome_30s_peticion_datos_mono_multi_mensaje replaces it with the
                        // length announced in the first segment.
                        TotalBytesToSend = 70000; //provisional
                        if(fileToRX.FileType == 20) {
                            //Action: Request CID
                            RequestCID(ref receivedFile, ref fileName, fileToRX.FilePath);
                        } else if(RequestConfiguration(ref receivedFile, ref fileName) && receivedFile != null) {
                            string resFileName = FileDialogs.CheckPathAndChangeFileName(fileToRX.FilePath, fileName, "cfp");
                            var tmpZipFile = GlobalVariables.LocalAppDataTempFolder + "relayconfig.zip";
                            if(File.Exists(tmpZipFile)) {
                                File.Delete(tmpZipFile);
                            }
                            File.WriteAllBytes(tmpZipFile, receivedFile);
                            var defaultImportedConfExtracted = "temp_1.dat";
                            using(FileStream fsRX = new FileStream(tmpZipFile, FileMode.Open, FileAccess.Read)) {
                                using(ZipFile zf = new ZipFile(fsRX)) {
                                    // A download without temp_1.dat throws, and the outer catch
                                    // logs it. The loop is left at that point, so the remaining
                                    // files are not fetched.
                                    ZipEntry ze = zf.GetEntry(defaultImportedConfExtracted);
                                    if(ze == null) {
                                        throw new ArgumentException(defaultImportedConfExtracted, "not found in Zip");
                                    }
                                    using(Stream s = zf.GetInputStream(ze)) {
                                        byte[] readBytes = new byte[ze.Size];
                                        s.Read(readBytes, 0, readBytes.Length);
                                        File.WriteAllBytes(resFileName, readBytes);
                                    }
                                }
                            }
                            UpdateLog("{0}", UITextLookupConverter.Traduccion("Configuration saved to file") + ": " + resFileName);
                        }   
                    }
                }
            }catch(Exception ex) {
                UpdateLog("{0}", "Exception" + ": " + ex.Message);
            } finally {
                CommsDetail = UITextLookupConverter.Traduccion("Closing connection");
                ProgressChanged(this, null);
                CYMEMEX_Log.SaveToLogFile(ProcomeLogPath);
                CerrarSesion();
                FileTransferCompleted(this, null);
            }
        }

        /// <summary>
        /// Sends the File buffer as a binary configuration and requests the activation of the configuration
        /// </summary>
        /// <param name="configFileName"></param>
        /// <param name="perfil"></param>
        /// <param name="checksums"></param>
        /// <returns></returns>
        public bool SendConfiguration(string configFileName, string perfil, List<string> checksums) {
            // Reads the packed file, then runs three dependent steps: the binary part with INF
            // 0x0b, the ASCII part with INF 0x0c, and the ASDU 120 activation with INF 0xA6. Each
            // step runs only if the previous one succeeded. TotalBytesToSend is reset for each
            // part, so the progress bar restarts for each. Returns false if the file cannot be
            // parsed.
            st_fich_compacto st_ficheroRX = new st_fich_compacto();
            uint codError = 0;
            BytesSent = 0;
            bool allOk = false;
            try {
                if(GetConfigurationData(configFileName, ref st_ficheroRX)) { 
                    TotalBytesToSend = st_ficheroRX.fich_compilado.tamaniofich; //reset to provisional size

                    CommsDetail = UITextLookupConverter.Traduccion("Sending configuration binary data");
                    allOk = EnviaFicheroGenerico(
                        0x0b,
                        st_ficheroRX.fich_compilado.datos_fichero,
                        ref codError,
                        false);
                    if(allOk) {
                        UpdateLog("{0}", UITextLookupConverter.Traduccion("Binary configuration sent"));
                        TotalBytesToSend = st_ficheroRX.fich_configuracion.tamaniofich; //reset to provisional size
                        CommsDetail = UITextLookupConverter.Traduccion("Sending configuration ASCII data");
                        ProgressChanged(this, null);
                        allOk = EnviaFicheroGenerico(
                            0x0c,
                            st_ficheroRX.fich_configuracion.datos_fichero,
                            ref codError,
                            false);
                        if(allOk) {
                            UpdateLog("{0}", UITextLookupConverter.Traduccion("ASCII configuration sent"));
                            CommsDetail = UITextLookupConverter.Traduccion("Send 'activate configuration' command");
                            UpdateLog("{0}", UITextLookupConverter.Traduccion("Activate configuration"));
                            allOk = EnviaActualizarConfiguracion_A120(0xA6);
                        }
                    } else {
                        UpdateLog("{0}", UITextLookupConverter.Traduccion("Error in the transmission of the binary configuration file"));
                    }
                }
            } catch(Exception ex) {
                UpdateLog("{0}", "Exception" + ": " + ex.Message);
                allOk = false;
            }
            ProgressChanged(this, null);
            return allOk;
        }

        /// <summary>
        /// Sends the File to the relay
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="inf"></param>
        /// <returns></returns>
        public bool SendFile(string filePath, int inf) {
            // Sends the whole file in one EnviaFicheroGenerico call, with inf as the INF byte of
            // the ASDU 180 header. No activation command follows.
            uint codError = 0;
            bool allOk = false;
            try {
                using (FileStream fsSource = File.OpenRead(filePath)) {
                    byte[] fileBytes = new byte[fsSource.Length];
                    fsSource.Read(fileBytes, 0, fileBytes.Length);
                    TotalBytesToSend = fileBytes.Length; //reset to provisional size
                    CommsDetail = UITextLookupConverter.Traduccion("Sending configuration binary data");
                    allOk = EnviaFicheroGenerico(
                        inf,
                        fileBytes,
                        ref codError,
                        false);
                }
            } catch(Exception ex) {
                UpdateLog("{0}", "Exception" + ": " + ex.Message);
                allOk = false;
            }
            ProgressChanged(this, null);
            return allOk;
        }

        public bool SendCID(string filePath) {
            // Builds a payload of a 4-byte size, a 128-byte name field and the file body. It sends
            // the payload with INF 0x14, then activates it with INF 0xA8. RequestCID expects the
            // same layout when reading.
            uint codError = 0;
            bool allOk = false;
            try {
                using(FileStream fsSource = File.OpenRead(filePath)) {
                    // The size counts the name field plus the body. BitConverter.GetBytes(long)
                    // yields 8 bytes and the resize keeps the first 4, which are the low-order
                    // ones on a little-endian machine. A 1000-byte file gives 1128, sent as 68 04
                    // 00 00.
                    byte[] fileSize = BitConverter.GetBytes(128 + fsSource.Length);
                    Array.Resize<byte>(ref fileSize, 4);
                    // The name field carries the base name with .CID; the bytes after it stay 0.
                    var filenameBytes = System.Text.Encoding.ASCII.GetBytes(Path.GetFileNameWithoutExtension(filePath) + ".CID");
                    using(MemoryStream ms = new MemoryStream()) {
                        fsSource.CopyTo(ms);
                        var fileBytes = ms.ToArray();
                        byte[] bytesToSend = new byte[4 + 128 + fileBytes.Length];
                        Array.Copy(fileSize, bytesToSend, fileSize.Length);
                        filenameBytes.CopyTo(bytesToSend, 4);
                        fileBytes.CopyTo(bytesToSend, 132);
                        TotalBytesToSend = bytesToSend.Length; //reset to provisional size
                        CommsDetail = UITextLookupConverter.Traduccion("Sending configuration binary data");
                        allOk = EnviaFicheroGenerico(
                            0x14,
                            bytesToSend,
                            ref codError,
                            false);
                        if(allOk) {
                            allOk = EnviaActualizarConfiguracion_A120(0xA8);
                        }
                    }
                }
            } catch(Exception ex) {
                UpdateLog("{0}", "Exception" + ": " + ex.Message);
                allOk = false;
            }
            ProgressChanged(this, null);
            return allOk;
        }

        /// <summary>
        /// Requests the CID file with ASDU 179 and INF 0x14, and reads back SendCID's layout:
        /// 4-byte size, 128-byte name, body from offset 132. NULs and invalid file-name characters
        /// are removed from the name, and an empty name means nothing is stored. The body is moved
        /// to the front and trimmed to size − 128 bytes, so size 1128 keeps 1000 bytes.
        /// ExtractAndDescompressFile then writes and decompresses it.
        /// </summary>
        public bool RequestCID(ref byte[] rxData, ref string fileName, string filePath) {
            BytesSent = 0;
            bool allOk = false;
            int ficheroOUTsize = 0;
            try {
                // VSQ 0x81, COT 179 and FUN 254 form the request shape shared by every file
                // download here; only INF selects what the device sends back.
                BuildASDUHeader(0xB3, 0x81, 0xB3, 0xFE, 0x14); //nASDU=179, vsq=081,cot=179,fun=254 (TNeg),inf=14
                if(procome_30s_peticion_datos_mono_multi_mensaje(null, ref rxData) == SalidaSNDCFMREQRSP.ok) {
                    if(rxData != null && rxData.Length > 0) {
                        ficheroOUTsize = BitConverter.ToInt32(rxData, 0);
                        fileName = System.Text.Encoding.Default.GetString(rxData, 4, 128).Trim();
                        fileName = fileName.Replace('\0', ' ').Trim();
                        foreach(char invalidFileNameChar in Path.GetInvalidFileNameChars()) {
                            fileName = fileName.Replace(invalidFileNameChar, '_');
                        }
                        // Returning here still runs the finally block, so the completion events
                        // fire on this path too.
                        if(String.IsNullOrEmpty(fileName)) {
                            UpdateLog("{0}", UITextLookupConverter.Traduccion("No configuration available"));
                            return false;
                        } else {
                            Array.Copy(rxData, 132, rxData, 0, ficheroOUTsize - 128);
                            Array.Resize(ref rxData, ficheroOUTsize - 128);
                        }
                        UpdateLog("{0}", UITextLookupConverter.Traduccion("Configuration received"));
                        allOk = ExtractAndDescompressFile(rxData, filePath, ref fileName);
                        if(allOk) {
                            UpdateLog("{0}", UITextLookupConverter.Traduccion("Configuration saved to ") + filePath + "\\" + fileName);
                        }
                    } else {
                        allOk = false;
                    }
                }
                if(!allOk) {
                    UpdateLog("{0}", UITextLookupConverter.Traduccion("Unable to receive the configuration"));
                }
            } catch(Exception ex) {
                UpdateLog("{0}", (UITextLookupConverter.Traduccion("Exception retrieving the configuration") + " " + ex.Message));
            } finally {
                ProgressChanged(this, null);
                FileTransferCompleted(this, null);
            }
            return allOk;
        }

        /// <summary>
        /// Requests the internal name of the configuration in the relay and its configured name
        /// </summary>
        /// <returns>Request was correct?</returns>
        public bool RequestConfiguration(ref byte[] rxData, ref string fileName) {
            // Makes two requests on ASDU 179. INF 10 returns the stored configuration's name,
            // version and checksum, which become the local file name. INF 12 returns the file
            // itself. If no file name results, there is no configuration and the second request is
            // not made.
            BytesSent = 0;
            const int COMPILED_NAME_LENGTH = 21;
            const int COMPILED_NAME_POS = 5;
            const int COMPILED_VERSION_POS = 27;
            const int CHECKSUM_POS = 29;
            string configName = "Imported";
            UInt16 configVersion = 0, configChecksum = 0;

            bool allOk = false;
            try {
                //1 - Request Fun=254 (TNeg), Inf=0Ah
                BuildASDUHeader(0xB3, 0x81, 0xB3, 0xFE, 10); //nASDU=179, vsq=081,cot=179,fun=254 (TNeg),inf=0A
                if(procome_30s_peticion_datos_mono_multi_mensaje(null, ref rxData) == SalidaSNDCFMREQRSP.ok && rxData != null) {
                    //Extract Config Name and Modelo
                    configName = System.Text.Encoding.Default.GetString(GenASDURX.Datos, COMPILED_NAME_POS, COMPILED_NAME_LENGTH).Trim();
                    // These offsets index GenASDURX.Datos, which is the last segment as received,
                    // with the message number at byte 0. Version and checksum are read in host
                    // byte order by BitConverter.
                    configVersion = BitConverter.ToUInt16(GenASDURX.Datos, COMPILED_VERSION_POS);
                    configChecksum = BitConverter.ToUInt16(GenASDURX.Datos, CHECKSUM_POS);
                    fileName = NormalizedConfigName(configName, configVersion, configChecksum);
                    if(String.IsNullOrEmpty(fileName)) {
                        UpdateLog("{0}", UITextLookupConverter.Traduccion("No configuration available"));
                        return false;
                    }

                    // Characters the platform forbids in file names become underscores.
                    foreach(char invalidFileNameChar in Path.GetInvalidFileNameChars()) {
                        fileName = fileName.Replace(invalidFileNameChar, '_');
                    }
                    //Step2 - Request Config
                    rxData = null;
                    BuildASDUHeader(0xB3, 0x81, 0xB3, 0xFE, 12); //nASDU=179, vsq=081,cot=179,fun=254 (TNeg),inf=0C
                    CommsDetail = UITextLookupConverter.Traduccion("Receiving configuration");
                    if(procome_30s_peticion_datos_mono_multi_mensaje(null, ref rxData) == SalidaSNDCFMREQRSP.ok && rxData != null) {
                        // Drops the 4-byte length field at the start of the joined data by
                        // shifting the rest left; the array keeps its length.
                        Array.Copy(rxData, 4, rxData, 0, rxData.Length - 4);
                        UpdateLog("{0}", UITextLookupConverter.Traduccion("Configuration received"));
                        allOk = true;
                    }
                }
                if(!allOk) {
                    UpdateLog("{0}", UITextLookupConverter.Traduccion("Unable to receive the configuration"));
                }
            } catch(Exception ex) {
                UpdateLog("{0}", (UITextLookupConverter.Traduccion("Exception retrieving the configuration") + " " + ex.Message));
            } finally {
                ProgressChanged(this, null);
                FileTransferCompleted(this, null);
            }
            return allOk;
        }

        /// <summary>
        /// Requests software information with ASDU 179 and INF 0x11, and hands back only the
        /// profile checksum at Datos offset 47. It returns true unless an exception occurs. On a
        /// failed request profileChecksum keeps the caller's value, and IsValidVersion passes 0.
        /// </summary>
        public bool RequestRelaySWInformationData(ref ushort profileChecksum) {
            BytesSent = 0;
            string functionalProfileIdentifier = string.Empty;
            UInt16 sapVersion    = 0;
            byte[] datosRX = null;
            SalidaSNDCFMREQRSP retVal = SalidaSNDCFMREQRSP.errcomms;
            try {
                //1 - Request Fun=254 (TNeg), Inf=11h
                BuildASDUHeader(0xB3, 0x81, 0xB3, 0xFE, 0x11); //nASDU=179, vsq=081,cot=179,fun=254 (TNeg),inf=11
                if((retVal = procome_30s_peticion_datos_mono_multi_mensaje(null, ref datosRX)) == SalidaSNDCFMREQRSP.ok) {
                    if(datosRX != null) {
                        //Extract profile identifier, application id, version and checksum
                        functionalProfileIdentifier = RemoveInvalidCharsFromString(System.Text.Encoding.Default.GetString(GenASDURX.Datos, 7, 32).Trim());
                        var internalProcomeApplicationId = System.Text.Encoding.Default.GetString(GenASDURX.Datos, 39, 6);
                        sapVersion = BitConverter.ToUInt16(GenASDURX.Datos, 45);
                        profileChecksum = BitConverter.ToUInt16(GenASDURX.Datos, 47);
                    } else {
                        UpdateLog("{0}", UITextLookupConverter.Traduccion("No information available"));
                    }
                } else {
                    UpdateLog("{0}", UITextLookupConverter.Traduccion("Unabled to retrieve information") + " " + retVal.ToString());
                }
            } catch(Exception) {
                UpdateLog("{0}", "Exception retrieving the information of the relay");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parses the packed configuration file in this order, with integers in host byte order:
        /// int32 name length, the name bytes, int32 checksum count, and that many uint32 checksums.
        /// Then, for the compiled part and then the ASCII part, a type byte, an int32 size and that
        /// many data bytes. A 5-byte name puts the checksum count at offset 9. Any read or
        /// allocation error returns false, and the stream is closed in finally.
        /// </summary>
        private bool GetConfigurationData(string configFileName, ref st_fich_compacto fich_compacto) {
            FileStream fsOrigen = null;
            try {
                fsOrigen = File.OpenRead(configFileName);
            }catch(Exception) {
                return false;
            }
            var fichs = fsOrigen.Length;

            try {
                byte[] pivote = new byte[4];
                fsOrigen.Read(pivote, 0, 4);
                fich_compacto.size_nomperfil = BitConverter.ToInt32(pivote, 0);

                fich_compacto.nomperfil = new byte[fich_compacto.size_nomperfil];
                fsOrigen.Read(fich_compacto.nomperfil, 0, fich_compacto.size_nomperfil);

                fsOrigen.Read(pivote, 0, 4);
                fich_compacto.numchks = (uint)BitConverter.ToInt32(pivote, 0);
                // With a count of 0 no checksum array is allocated and no checksum bytes are read.
                if(fich_compacto.numchks > 0) {
                    fich_compacto.lista_checksums = new uint[fich_compacto.numchks];
                    byte[] checksumBytes = new byte[fich_compacto.numchks * 4];
                    fsOrigen.Read(checksumBytes, 0, checksumBytes.Length);
                    for(int k = 0; k < fich_compacto.numchks; k++) {
                        fich_compacto.lista_checksums[k] = BitConverter.ToUInt32(checksumBytes, k * 4);
                    }
                }

                // Header of the compiled part; its size also drives the progress bar in
                // SendConfiguration.
                fich_compacto.fich_compilado.tipofichero = Convert.ToByte(fsOrigen.ReadByte());
                fsOrigen.Read(pivote, 0, 4);
                fich_compacto.fich_compilado.tamaniofich = Convert.ToUInt64(BitConverter.ToInt32(pivote, 0));

                if (fich_compacto.fich_compilado.tamaniofich > 0) {
                    fich_compacto.fich_compilado.datos_fichero = new byte[fich_compacto.fich_compilado.tamaniofich];
                    fsOrigen.Read(fich_compacto.fich_compilado.datos_fichero, 0,
                        Convert.ToInt32(fich_compacto.fich_compilado.tamaniofich));
                }

                fich_compacto.fich_configuracion.tipofichero = Convert.ToByte(fsOrigen.ReadByte());
                fsOrigen.Read(pivote, 0, 4);
                fich_compacto.fich_configuracion.tamaniofich = Convert.ToUInt64(BitConverter.ToInt32(pivote, 0));

                if (fich_compacto.fich_configuracion.tamaniofich > 0)
                {
                    fich_compacto.fich_configuracion.datos_fichero = new byte[fich_compacto.fich_configuracion.tamaniofich];
                    fsOrigen.Read(fich_compacto.fich_configuracion.datos_fichero, 0,
                        Convert.ToInt32(fich_compacto.fich_configuracion.tamaniofich));
                }
            } catch(Exception) {
                return false;
            } finally {
                fsOrigen.Close();
            }
            return true;
        }

        //----------------------------------------------------------------------
        public bool EnviaFicheroGenerico(int id, byte[] datos, ref uint cod_error, bool con_dlg_cancel) {
            // Sends datos as a segmented ASDU 180 transfer (COT 180, FUN 254, INF = id). The
            // outcome comes only from the final ASDU 180 reply: first data byte 0xD0 means
            // success, and any other value is returned in cod_error. The port timeout is raised by
            // 4000 ms for the transfer and lowered afterwards. Clearing GenASDURX.Datos first
            // means a null value afterwards shows that no reply ASDU arrived. An id above 255
            // makes Convert.ToByte throw, which is caught and returned as failure.
            bool allOk;
            string datosRX = String.Empty;
            try {
                //Special
                puerto.Timeout = puerto.Timeout + 4000;
                BuildASDUHeader(0xB4, 0x81, 0xB4, 0xFE, Convert.ToByte(id));
                GenASDURX.Datos = null;
                allOk = procome_30s_envio_no_urgente_mono_multi_con_confirmacion(
                    datos,
                    con_dlg_cancel,
                    datosRX);
                puerto.Timeout = puerto.Timeout - 4000;
                if (GenASDURX.Datos == null) {
                    UpdateLog("{0}", UITextLookupConverter.Traduccion("Unabled to send file") + " " + UITextLookupConverter.Traduccion("No answer received"));
                    return false;
                }
                // 0xD0 counts as success even when allOk is false, because only the reply byte
                // decides.
                if (GenASDURX.Datos[0] == 0xD0) {
                    //Transfer successful
                    return true;
                }
                if(!allOk) {
                    UpdateLog("{0}", UITextLookupConverter.Traduccion("Unabled to send file"));
                } else {
                    cod_error = GenASDURX.Datos[0];
                    UpdateLog("{0}", UITextLookupConverter.Traduccion("Unabled to send file") + ". " + UITextLookupConverter.Traduccion("Error code received") + ": " + cod_error.ToString());
                }
                return false;
            } catch(Exception ex) {
                UpdateLog("{0}", UITextLookupConverter.Traduccion("Unabled to send file") + ". Exception: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Activation command: the data bytes 0x02 0x00 in an ASDU 120 with the given INF, 0xA6
        /// after a packed configuration and 0xA8 after a CID file.
        /// </summary>
        public bool EnviaActualizarConfiguracion_A120(byte inf = 0xA6)
        {
            byte[] pBufAsdu = new byte[2];
            pBufAsdu[0] = 0x02;
            pBufAsdu[1] = 0x00;
            return procome_30_comando_interpretado(pBufAsdu, inf);
        }

        /// <summary>
        /// Wraps datosTX in an ASDU 120 with VSQ 0x81, COT 120 and FUN 255, then runs the confirmed
        /// send and the reply check.
        /// </summary>
        public bool procome_30_comando_interpretado(byte[] datosTX, byte inf)
        {
            string datosRX = String.Empty;
            BuildASDUHeader(0x78, 0x81, 0x78, 0xFF, inf);
            return procome_30s_envio_urgente_mono_con_confirmacion_ycin(datosTX, datosRX, 120);
        }

        /// <summary>
        /// Cuts the next chunk of datos starting at lngEnviados and lowers LngDatosFichRestantes;
        /// only the caller advances lngEnviados. The only caller passes the full file length as
        /// lngtot, so 1 to 245 bytes go out whole and larger files in 246-byte chunks. ultmsj is 0
        /// while more than one chunk remains and 1 for the last. 600 bytes give 246, 246 and 108;
        /// exactly 246 bytes give a single last chunk. BytesSent is set to the offset before this
        /// chunk. With no bytes left it returns an empty array and ultmsj 1.
        /// </summary>
        private byte[] CreaMsjFichero(byte[] datos, ref uint lngEnviados, ref ushort ultmsj, uint lngtot, ref uint LngDatosFichRestantes)
        {
            ushort longMsg = 0;

            ultmsj = 1;

            byte[] bytes;

            if (LngDatosFichRestantes > 0)
            {
                if (lngtot > 0 && lngtot < LONG_MAX_MSG)
                {
                    if (LngDatosFichRestantes > lngtot)
                    {
                        longMsg = (ushort)lngtot;
                        ultmsj = 0;
                    }
                    else
                        longMsg = (ushort)LngDatosFichRestantes;
                }
                else
                    if (LngDatosFichRestantes > LONG_MAX_MSG)
                    {
                        longMsg = LONG_MAX_MSG;
                        ultmsj = 0;
                    }
                    else
                        longMsg = (ushort)LngDatosFichRestantes;

                bytes = new byte[longMsg];
                Array.Copy(datos, lngEnviados, bytes, 0, longMsg);

                LngDatosFichRestantes -= longMsg;

                BytesSent = lngEnviados;
            }
            else {
                bytes = new byte[0];
            }

            return bytes;
        }

        /// <summary>
        /// Sends datosTx as numbered segments, each confirmed by SendConfirm, and reads the ASDU
        /// 180 reply after the last one. The first data byte of each segment is the message byte.
        /// Bit 7 set means more segments follow, and the low seven bits count from 1. A 600-byte
        /// file goes out with message bytes 0x81, 0x82 and finally 0x03. The loop ends on the first
        /// failed confirm or reply check.
        /// </summary>
        private bool procome_30s_envio_no_urgente_mono_multi_con_confirmacion(byte[] datosTx, bool con_dlg_cancel, string datosRX)
        {
            bool allOk = false;
            SalidaSNDCFMREQRSP retVal;
            ushort ultMsj = 1;
            byte[] buftxmsj;
            uint lngEnviados = 0;
            uint LngFichRestante = (uint)datosTx.Length;
            byte num_msj = 0;

            try {
                do {
                    buftxmsj = CreaMsjFichero(datosTx,
                                                ref lngEnviados,
                                                ref ultMsj,
                                                (uint)datosTx.Length,
                                                ref LngFichRestante);
                    GenASDUTX.Datos = new byte[buftxmsj.Length + 1];
                    if (GenASDUTX.u8VSQ == 0) { /* En VSQ se guarda el numero del mensaje */
                        GenASDUTX.u8VSQ = Convert.ToByte(ultMsj & 0x7FFF);
                        if ((ultMsj & 0x8000) > 0)
                            ultMsj = 0;
                        else
                            ultMsj = 1;
                    }
                    // Not the last segment: 0x81 for the first segment or after a wrap, otherwise
                    // num_msj, which already carries bit 7 from the previous byte plus one.
                    if (ultMsj == 0)
                    { /* No es el ultimo mensaje */
                        if (num_msj == 0 || num_msj > 255)
                            GenASDUTX.Datos[0] = 0x81;
                        else
                            GenASDUTX.Datos[0] = num_msj;
                    }
                    else { /* Es el ultimo mensaje */
                        // Last segment: the same number with bit 7 cleared, so a single-chunk file
                        // sends 0x01.
                        GenASDUTX.Datos[0] = num_msj;
                        if (num_msj == 0 || num_msj > 255)
                            GenASDUTX.Datos[0] = 0x81;
                        GenASDUTX.Datos[0] &= 0x7f;
                    }
                    Array.Copy(buftxmsj, 0, GenASDUTX.Datos, 1, buftxmsj.Length);
                    GenASDUTX.u8LongDatos = Convert.ToByte(buftxmsj.Length + 1);

                    if ((allOk = SendConfirm())) {
                        // After 0xFF the counter restarts at 0, which avoids Convert.ToByte(256)
                        // throwing. The next byte is then 0x81 again, so the counts run from 1 to
                        // 127.
                        if (GenASDUTX.Datos[0] == 0xFF)
                            num_msj = 0;
                        else
                            num_msj = Convert.ToByte(GenASDUTX.Datos[0] + 1);
                        lngEnviados += Convert.ToUInt32(buftxmsj.Length);

                        // Only the last segment (bit 7 clear) triggers the class-1 poll for the
                        // ASDU 180 result. Returning true here leaves that reply in GenASDURX for
                        // EnviaFicheroGenerico.
                        if ((GenASDUTX.Datos[0] & 0x80) <= 0) //request data
                        {
                            if((retVal = RequestData_Class1()) == SalidaSNDCFMREQRSP.ok)
                            {
                                if (CompruebaEASDU(180) == SalidaSNDCFMREQRSP.ok)
                                {
                                    datosRX = Encoding.Default.GetString(GenASDURX.Datos, 0, GenASDURX.u8LongDatos).Trim();
                                    return true;
                                }
                                allOk = false;
                            }
                            else
                            {
                                allOk = false;
                                if(retVal == SalidaSNDCFMREQRSP.nak) {
                                    AddToLogFile("Respond NACK Received. Unavailable Data");
                                } else {
                                    AddToLogFile("Invalid ASDURX" + " " + retVal.ToString());
                                }
                            }
                        }

                        
                    }

                    // Percentage of bytes confirmed: after two of three chunks of a 600-byte file,
                    // 492 * 100 / 600 = 82.
                    UpdateProgressBar(CommsDetail, Convert.ToInt32(Math.Truncate((decimal)(lngEnviados * 100 / Convert.ToUInt32(datosTx.Length)))));
                } while (allOk == true);
            } catch(Exception ex) {
                CommsDetail = "Exception: " + ex.Message;
                return false;
            }

            return allOk;
        }

        /// <summary>
        /// Sends a single confirmed ASDU, then polls class-1 data for the ASDU 120 answer. The
        /// command counts as accepted only when data byte 2 of that answer is 0. Any other value is
        /// logged as the rejection code.
        /// </summary>
        private bool procome_30s_envio_urgente_mono_con_confirmacion_ycin(byte[] datosTx, string datosRX, byte cot)
        {
            bool allOk = false;

            GenASDUTX.u8LongDatos = Convert.ToByte(datosTx.Length);
            GenASDUTX.Datos = new byte[datosTx.Length];
            Array.Copy(datosTx, GenASDUTX.Datos, datosTx.Length);
            try {

                if ((allOk = SendConfirm())) { //Envia confirmado
                    // Resets the sequence number so RequestRespond does not compare against an
                    // earlier transfer.
                    lastmsg = 0;
                    SalidaSNDCFMREQRSP retVal;
                    if((retVal = RequestData_Class1()) == SalidaSNDCFMREQRSP.ok)
                    {
                        if((retVal = CompruebaEASDU(120)) == SalidaSNDCFMREQRSP.ok) {
                            if (GenASDURX.Datos != null && GenASDURX.u8LongDatos > 0) {
                                datosRX = Encoding.Default.GetString(GenASDURX.Datos, 0, GenASDURX.u8LongDatos).Trim();
                                if(GenASDURX.Datos[2] == 0)
                                    return true;
                                else {
                                    UpdateLog("{0}", UITextLookupConverter.Traduccion("Command rejected") + " " + GenASDURX.Datos[2].ToString());
                                    return false;
                                }
                            }
                        } else {
                            allOk = false;
                            UpdateLog("{0}", UITextLookupConverter.Traduccion("Invalid ASDU received") + " " + retVal.ToString());
                        }
                    } else if(retVal == SalidaSNDCFMREQRSP.nak)
                    {
                        allOk = false;
                        UpdateLog("{0}", UITextLookupConverter.Traduccion("NAK received. Unavailable Data") + " " + retVal.ToString());
                    } else
                    {
                        allOk = false;
                        UpdateLog("{0}", UITextLookupConverter.Traduccion("Communication error") + " " + retVal.ToString());
                    }
                }
            } catch(Exception ex) {
                UpdateLog("{0}", "procome_30s_envio_urgente_mono_con_confirmacion_ycinException " + ex.Message);
            }

            return allOk;
        }

        /// <summary>
        /// Sends the request already built in GenASDUTX, with datosTx as data when given. It then
        /// polls class-1 data and joins the ASDU 179 segments until one arrives with bit 7 of its
        /// first byte clear. Each segment's message byte is dropped before appending, and a segment
        /// whose number equals lastmsg is a repeat and is skipped. datosRX is replaced only when
        /// something was collected, so callers passing null must still check for null. The return
        /// value is the status of the last exchange.
        /// </summary>
        private SalidaSNDCFMREQRSP procome_30s_peticion_datos_mono_multi_mensaje(byte[] datosTx, ref byte[] datosRX)
        {
            int new_msg;
            List<byte> arrlistData = new List<byte>();
            List<byte> arrListRx = new List<byte>();
            SalidaSNDCFMREQRSP retVal = SalidaSNDCFMREQRSP.errcomms;
            int longTotal = 0;

            try {
                if (datosTx != null) {
                    GenASDUTX.u8LongDatos = Convert.ToByte(datosTx.Length);
                    GenASDUTX.Datos = new byte[datosTx.Length];
                    Array.Copy(datosTx, GenASDUTX.Datos, datosTx.Length);
                }
                if (SendConfirm()) {
                    retVal = SalidaSNDCFMREQRSP.ok;
                    BytesSent = 0;
                    lastmsg = 0;
                    do {
                        if ((retVal = RequestData_Class1()) == SalidaSNDCFMREQRSP.ok) {
                            if ((retVal = CompruebaEASDU(179)) == SalidaSNDCFMREQRSP.ok) {
                                // The first segment announces the total length in data bytes 1..4.
                                // TotalBytesToSend adds 4 for that field, so 1000 announced bytes
                                // give 1004.
                                if (BytesSent == 0 && GenASDURX.u8LongDatos > 5) {
                                    longTotal = BitConverter.ToInt32(GenASDURX.Datos, 1);
                                    TotalBytesToSend = longTotal + 4;
                                }

                                if (GenASDURX.Datos != null && GenASDURX.u8LongDatos > 0) {
                                    new_msg = GenASDURX.Datos[0] & 0x7f;
                                    if (lastmsg != new_msg) {
                                        arrlistData = GenASDURX.Datos.ToList<byte>();
                                        arrlistData.RemoveAt(0);
                                        arrListRx.AddRange(arrlistData);
                                        lastmsg = new_msg;

                                        // BytesSent counts whole segments, message byte included,
                                        // and only drives the progress bar.
                                        if (arrListRx.Any())
                                            BytesSent += Convert.ToDouble(GenASDURX.u8LongDatos);
                                    }
                                }
                            } else {
                                CommsLog = UITextLookupConverter.Traduccion("Invalid Frame") + " " + retVal.ToString();
                            }
                        }
                        UpdateProgressBar(CommsDetail, Convert.ToInt32((Math.Truncate((decimal)(BytesSent * 100 / Convert.ToUInt32(TotalBytesToSend))))));
                    } while ((GenASDURX.Datos[0] & 0x80) > 0 && retVal == SalidaSNDCFMREQRSP.ok);
                }
                if (arrListRx != null && arrListRx.Count > 0) {
                    datosRX = new byte[arrListRx.Count];
                    datosRX = arrListRx.ToArray();
                }
            } catch(Exception ex) {
                AddToLogFile("{0}", "procome_30s_peticion_datos_mono_multi_mensaje exception " + ex.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Sends the first Request from the Client to the Relay asking for remaining data
        /// </summary>
        /// <returns></returns>
        private SalidaSNDCFMREQRSP RequestData_Class1() {
            // Builds the control byte for a class-1 data request (function code plus the FCV, fcb
            // and PRM bits) and sends it through RequestRespond, which returns the parsed reply or
            // an error status.
            string strMsg = String.Empty;
            byte control = 0;
            CreateFT1_2F(serverPhysicalAddress, PROCOMEConstants.functionTypesDicco["REQUEST_CLASS1"],
                PROCOMEConstants.bitTypesDicco["FCV"], fcb, ref strMsg, ref control);
            return RequestRespond(control);
        }

        /// <summary> Closes the communication port </summary>
        public override bool CerrarSesion() {
            // Closes the port if one was opened and resets the status text, the log line and the
            // progress; always returns true.
            bool retVal = true;
            if(puerto != null) {
                puerto.ClosePort();
            }
            Status = UITextLookupConverter.Traduccion("Disconnected");
            CommsLog = "";
            ProgressPercentage = 0;
            return retVal;
        }

        #region Communication auxiliary functions
        /// <summary>
        /// Send Confirm Frame and receives the reply
        /// </summary>
        /// <returns></returns>
        private bool SendConfirm() {
            // Sends GenASDUTX as a long frame with control 0x53 and waits for a short
            // confirmation. 0x53 has bit 0x10 set, so RellenaTramaV adds fcb, giving 0x73 when fcb
            // is 0x20. A reply function code of 0 flips fcb and succeeds; code 1, any other code,
            // or no valid short frame fails. With retries at 0 nothing is sent.
            const byte SNDCFM = 0x53;
            int longitud;
            AddToLogFile("{0}", "SendConfirm");
            SalidaSNDCFMREQRSP retVal = SalidaSNDCFMREQRSP.ok;
            try {
                intento = 0;
                while(intento < retries) {
                    TransmitFrameV(SNDCFM);
                    if(ReceiveFrameF(out longitud, false)) {
                        byte receivedC = rxBuffer[1];
                        switch(receivedC & 0x0F) {
                            case 0x00://Confirm OK
                                fcb ^= 0x20;
                                if((receivedC & PROCOMEConstants.bitTypesDicco["DFC"]) != 0) {
                                    dfc = true;
                                }
                                return true;
                            case 0x01:
                                retVal = SalidaSNDCFMREQRSP.errcomms;
                                AddToLogFile("SalidaSNDCFMREQRSP={0}", retVal.ToString());
                                return false;
                            default:
                                return false;
                        }
                    } else {
                        return false;
                    }
                }
            }catch(Exception ex) {
                AddToLogFile("{0}", "SendConfirm exception " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Sends the request to the owned relay. Repeats the request until 
        /// retries parameter has been met or timeout has been exceeded
        /// </summary>
        /// <param name="control">Control byte with control options</param>
        /// <returns>Status of the received ASDU</returns>
        private SalidaSNDCFMREQRSP RequestRespond(byte control) {
            // Sends the short request with control up to retries times. It returns ok for the
            // first long frame whose function code is RESP_USER, after unpacking it into
            // GenASDURX. NAK short frames are retried after TimeBtwRetries until the deadline, and
            // invalid frames also sleep and retry.
            SalidaSNDCFMREQRSP retVal = SalidaSNDCFMREQRSP.errcomms;
            DateTime actualT = DateTime.Now;
            DateTime maxT;
            // The deadline is retries × puerto.Timeout ms but never less than 2 s; 3 retries at
            // 500 ms give 1500, so 2 s is used. It is checked only after a NAK.
            try {
                //Ampliamos el tiempo que pretendemos esperar por lo que máximo esperamos 2 segundos, porque el tiempo
                //viene dado por el número de reintentos y el tiempo máximo entre cada reintento
                if((retries * puerto.Timeout) < 2000) {
                    maxT = actualT.AddSeconds(2);
                } else {
                    maxT = actualT.AddMilliseconds((retries * puerto.Timeout));
                }
                for(intento = 0; intento < retries; intento++) {
                    TransmitFrameF(control);
                    if(ReceiveFrameV()) {//Trama larga
                        // On a retry, when lastmsg is set, the first data byte of the new frame
                        // (rxBuffer[12]) must carry lastmsg + 1. With lastmsg 4, number 5 passes
                        // and a repeated 4 returns msgnumKO.
                        if(intento > 0) {//Reintentando
                            var new_msg = rxBuffer[12] & 0x7F;
                            if(lastmsg != 0 && new_msg != lastmsg + 1) {
                                UpdateLog("{0}", UITextLookupConverter.Traduccion("Invalid ASDU received") + " " + SalidaSNDCFMREQRSP.msgnumKO.ToString());
                                return SalidaSNDCFMREQRSP.msgnumKO;
                            }
                        }
                        // Any valid long reply flips fcb, even one skipped below for a different
                        // function code.
                        fcb ^= 0x20;
                        if((rxBuffer[4] & 0x0F) != PROCOMEConstants.commsRespondCodesDicc["RESP_USER"])
                            continue;
                        ExtraerASDURX();
                        return SalidaSNDCFMREQRSP.ok;
                    } else {//Trama corta
                        // A valid short reply flips fcb too; only a NACK code turns into nak.
                        if(TestFrame(rxBuffer, SHORT_FRAME_LENGTH) == TipoTramaPROCOME.VALID_SHORTFRAME) {
                            fcb ^= 0x20;
                            if((rxBuffer[1] & 0x0F) == PROCOMEConstants.commsRespondCodesDicc["RESP_NACK"]) {
                                retVal = SalidaSNDCFMREQRSP.nak;
                                AddToLogFile("{0}", "Respond NAK", rxBuffer, SHORT_FRAME_LENGTH);
                                actualT = DateTime.Now;
                                if(actualT > maxT) {
                                    break;
                                }
                                Thread.Sleep(TimeBtwRetries);
                            } else {
                                retVal = SalidaSNDCFMREQRSP.errcomms;
                            }
                        } else {
                            Thread.Sleep(TimeBtwRetries);
                            retVal = SalidaSNDCFMREQRSP.errcomms;
                        }
                    }

                }
                if(retVal == SalidaSNDCFMREQRSP.errcomms) {
                    UpdateLog("{0}", rxBuffer, MAX_BUF_LENGTH, UITextLookupConverter.Traduccion("Error") + UITextLookupConverter.Traduccion("Invalid frame"));
                }
            }catch(Exception ex) {
                AddToLogFile("{0}", "RequestRespond exception " + ex.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Sends a ResetLink to the associated relay.
        /// </summary>
        private bool SendResetLink() {
            // Resets the link with control 0x40 after setting fcb to 0x20 for the frames that
            // follow. 0x40 lacks bit 0x10, so no fcb is added to it. Any valid short frame from
            // the device address counts as success, and up to retries attempts are made.
            const byte SNDNOREPLY_RES_REMOTE_LINK = 0x40;

            AddToLogFile("SendResetLink");
            bool allOk = false;
            fcb = 0x20;
            int longitud = 0;
            try {
                for(intento = 0; intento < retries; intento++) {
                    TransmitFrameF(SNDNOREPLY_RES_REMOTE_LINK);
                    if(ReceiveFrameF(out longitud, true)) {
                        allOk = true;
                        break;
                    }
                }
            } catch(Exception ex) {
                AddToLogFile("{0}", "SendResetLink exception " + ex.Message);
            }
            return allOk;
        }

        /// <summary>
        /// Same retry pattern as SendResetLink, with control 0x49; fcb is neither added nor
        /// changed.
        /// </summary>
        private bool RequestStatusLink() {
            const byte RSTFCB = 0x49;
            AddToLogFile("RequestStatusLink");
            bool allOk = false;
            int longitud = 0;
            try {
                for(intento = 0; intento < retries; intento++) {
                    TransmitFrameF(RSTFCB);
                    if(ReceiveFrameF(out longitud, true)) {
                        allOk = true;
                        break;
                    }
                }
            } catch(Exception ex) {
                AddToLogFile("{0}", "RequestStatusLink exception " + ex.Message);
            }
            return allOk;
        }

        /// <summary>
        /// Builds and sends the 5-byte short frame for ctrl. Exceptions are logged and swallowed,
        /// so callers see a failure only as a missing reply.
        /// </summary>
        private void TransmitFrameF(byte ctrl) {
            try {
                if(fShowCommStatus != null) {
                    fShowCommStatus(1, intento + 1);
                }
                RellenaTramaF(ctrl);
                AddToLogFile("{0}", txBuffer, SHORT_FRAME_LENGTH, "TX=");
                puerto.TransmitFrame(txBuffer, SHORT_FRAME_LENGTH);
                if(fShowCommStatus != null) {
                    fShowCommStatus(0, 1);
                }
            }catch(Exception ex) {
                AddToLogFile("{0}", "TransmitFrameF exception " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the long frame from GenASDUTX: 12 header bytes, the data, the checksum and the end
        /// byte, so u8LongDatos + 14 bytes. Two data bytes give 16, which equals L + 6 with L = 10.
        /// </summary>
        private void TransmitFrameV(byte ctrl) {
            try {
                if(fShowCommStatus != null) {
                    fShowCommStatus(1, intento + 1);
                }
                RellenaTramaV(ctrl);
                AddToLogFile("{0}", txBuffer, GenASDUTX.u8LongDatos + 14, "TX=");
                puerto.TransmitFrame(txBuffer, GenASDUTX.u8LongDatos + 14);
                if(fShowCommStatus != null) {
                    fShowCommStatus(0, 1);
                }
                if(puerto.ErrorCode > 0) {
                    UpdateLog("{0}", UITextLookupConverter.Traduccion("Comms Error") + ": " + puerto.ErrorCode.ToString());
                }
            }catch(Exception ex) {
                AddToLogFile("{0}", "TransmitFrameV exception " + ex.Message);
            }
        }

        /// <summary>
        /// Reads one frame and accepts it only as a valid 5-byte short frame from the device
        /// address. longitud reports the raw byte count, so SNDCFMREQRSP can check for a long frame
        /// instead. A port timeout is logged only when no valid frame was read.
        /// </summary>
        private bool ReceiveFrameF(out int longitud, bool traza_error) {
            int num_bytes_rx;
            bool validFrame = false;
            try {
                if(fShowCommStatus != null) {
                    fShowCommStatus(2, intento + 1);
                }

                puerto.ReceiveFrame(rxBuffer, out num_bytes_rx);
                longitud = num_bytes_rx;
                if(num_bytes_rx > 0) {
                    if(num_bytes_rx >= SHORT_FRAME_LENGTH && TestFrame(rxBuffer, SHORT_FRAME_LENGTH) == TipoTramaPROCOME.VALID_SHORTFRAME) {
                        validFrame = true;
                    } else {
                        UpdateLog("{0}", UITextLookupConverter.Traduccion("Received Frame error"));
                    }
                    AddToLogFile("{0}", rxBuffer, SHORT_FRAME_LENGTH, "RX=");
                } else {
                    AddToLogFile("{0}", "No bytes received");
                }
                if(fShowCommStatus != null) {
                    fShowCommStatus(0, 1);
                }
                if(!validFrame && puerto.ErrorCode == (ushort)ErroresComms.TIMEOUT) {
                    UpdateLog("{0}", UITextLookupConverter.Traduccion("Read timeout"));
                }
            } catch(Exception ex) {
                AddToLogFile("{0}", "ReceiveFrameF exception " + ex.Message);
                longitud = 0;
            }
            return validFrame;
        }

        /// <summary>
        /// Returns true only for a valid long frame. A valid short frame returns false but stays in
        /// rxBuffer for RequestRespond to inspect.
        /// </summary>
        private bool ReceiveFrameV() {
            int num_bytes_rx;
            bool validFrame = false;
            try {
                if(fShowCommStatus != null) {
                    fShowCommStatus(2, intento + 1);
                }

                // Clears the start byte so a stale frame from the previous exchange cannot pass
                // TestFrame if the read does not overwrite it.
                rxBuffer[0] = 0x00;
                puerto.ReceiveFrame(rxBuffer, out num_bytes_rx);
                if(num_bytes_rx > 0) {
                    // The length comes from the frame's own L byte, and the frame must be L + 6
                    // bytes. Extra bytes read past that are cut from num_bytes_rx, which only
                    // affects the logged dump.
                    if(num_bytes_rx > SHORT_FRAME_LENGTH &&
                        TestFrame(rxBuffer, rxBuffer[1] + LONG_HEADER_PLUS_TAIL_LENGTH_NO_C_NO_ADD) == TipoTramaPROCOME.VALID_LONGFRAME) {
                        if(num_bytes_rx != rxBuffer[1] + LONG_HEADER_PLUS_TAIL_LENGTH_NO_C_NO_ADD) {
                            num_bytes_rx = rxBuffer[1] + LONG_HEADER_PLUS_TAIL_LENGTH_NO_C_NO_ADD;
                        }
                        validFrame = true;
                    } else if(TestFrame(rxBuffer, SHORT_FRAME_LENGTH) == TipoTramaPROCOME.VALID_SHORTFRAME) {
                        if((rxBuffer[1] & 0x0F) == PROCOMEConstants.commsRespondCodesDicc["RESP_NACK"]) {
                            AddToLogFile("{0}", "Respond NAK", rxBuffer, SHORT_FRAME_LENGTH);
                        }
                    } else {
                        UpdateLog("{0}", UITextLookupConverter.Traduccion("Received Frame format error"));
                    }
                    AddToLogFile("{0}", rxBuffer, num_bytes_rx, "RX=");
                } else {
                    AddToLogFile("{0}", UITextLookupConverter.Traduccion("No bytes received"));
                }
                if(fShowCommStatus != null) {
                    fShowCommStatus(0, 1);
                }
            } catch(Exception ex) {
                UpdateLog("{0}", "Exception in ReceiveFrameV: " + ex.Message);
            }
            return validFrame;
        }

        /// <summary>
        /// Function that sends the specific command and compares that the received asdu is the one
        /// we are expecting and not another. Otherwise returns error.
        /// </summary>
        /// <param name="nASDU"></param>
        /// <param name="nCOT"></param>
        /// <returns></returns>
        private SalidaSNDCFMREQRSP SNDCFMREQRSP(int nASDU, int nCOT) {
            // Sends GenASDUTX with control 0x53 and reads the answer. A short reply with control
            // 0x00 is followed by a 0x5B poll through RequestRespond. A reply of 0x09 starts up to
            // 50 further sends, with TimeBtwRetries pauses, until a long frame arrives. A long
            // frame received at once is unpacked directly. In each success case the ASDU type must
            // equal nASDU before the header table check.
            int longitud = 0;
            TransmitFrameV(0x53);
            bool t1 = ReceiveFrameF(out longitud, false);
            try {
                if(t1) {
                    fcb ^= 0x20;
                    // Nack
                    if(rxBuffer[1] == 0x00) {
                        if(RequestRespond(0x5B) != SalidaSNDCFMREQRSP.ok) {
                            return SalidaSNDCFMREQRSP.errcomms;
                        } else {
                            return CompruebaEASDU(Convert.ToByte(nASDU));
                        }
                    }
                    // Ack
                    else if(rxBuffer[1] == 0x09) {
                        for(int i = 0; i < 50; i++) {
                            TransmitFrameV(0x53);
                            if(ReceiveFrameF(out longitud, false)) {
                                fcb ^= 0x20;
                                Thread.Sleep(TimeBtwRetries);//Aseguramos un mínimo (en comms.cs al detectar error ponía un máximo
                            } else {
                                if(longitud > SHORT_FRAME_LENGTH &&
                                        TestFrame(rxBuffer, rxBuffer[1] + SHORT_FRAME_LENGTH) ==
                                        TipoTramaPROCOME.VALID_LONGFRAME){ //rxBuffer[1]=tamaño de la trama, aún así recibimos por lo menos 5 bytes
                                    //por lo que al comprobar si el tamaño es superior a 5 no se puede leer ya que estamos
                                    //comprobando el total del mensaje).
                                    fcb ^= 0x20;
                                    if(longitud != rxBuffer[1] + SHORT_FRAME_LENGTH) {
                                        longitud = rxBuffer[1] + SHORT_FRAME_LENGTH;
                                    }
                                    ExtraerASDURX();
                                    return CompruebaEASDU(Convert.ToByte(nASDU));
                                } else {//El tamaño no coincide con el que hemos recibido (y por tanto se considera trama incorrecta) o recibimos
                                    //menos de 6 caracteres.
                                    return SalidaSNDCFMREQRSP.errcomms;
                                }
                            }
                        }
                        return SalidaSNDCFMREQRSP.errcomms;

                    } else { //No es ACK ni NACK
                        return SalidaSNDCFMREQRSP.errcomms;
                    }
                } else if(longitud > SHORT_FRAME_LENGTH &&
                            TestFrame(rxBuffer, rxBuffer[1] + SHORT_FRAME_LENGTH) ==
                            TipoTramaPROCOME.VALID_LONGFRAME) { //rxBuffer[1]=tamaño de la trama, aún así recibimos por lo menos 5 bytes
                                                                //por lo que al comprobar si el tamaño es superior a 5 no se puede leer ya que estamos
                                                                //comprobando el total del mensaje).
                    fcb ^= 0x20;
                    ExtraerASDURX();
                    return CompruebaEASDU(Convert.ToByte(nASDU));
                } else {//El tamaño no coincide con el que hemos recibido (y por tanto se considera trama incorrecta) o recibimos
                        // menos de 6 caracteres.
                    return SalidaSNDCFMREQRSP.errcomms;
                }
            }catch(Exception ex) {
                AddToLogFile("{0}", "SNDCFMREQRSP exception " + ex.Message);
            }
            return SalidaSNDCFMREQRSP.errcomms;
        }

        /// <summary>
        /// Sum of length bytes from initialPos, wrapping modulo 256 because the total is kept in a
        /// byte: 0xF0 + 0x20 gives 0x10.
        /// </summary>
        private byte CalculateChecksum(byte[] buffer, int initialPos, int length) {
            byte checksum = 0;
            for(int i = initialPos; i < initialPos + length; i++) {
                checksum += buffer[i];
            }
            return checksum;
        }

        /// <summary>
        /// Validates a complete frame of the given length. Short frame: length 5, end byte,
        /// checksum over control and address, and address equal to address. Long frame: start and L
        /// both repeated, end byte last, checksum over the L bytes from index 4, L equal to length
        /// − 6, and byte 5 equal to address. For L = 10 the frame is 16 bytes, with the checksum at
        /// 14 and the end byte at 15.
        /// </summary>
        private TipoTramaPROCOME TestFrame(byte[] buffer, int length) {
            TipoTramaPROCOME retVal;
            if(buffer[0] == START_SHORTFRAME) {
                if((length != SHORT_FRAME_LENGTH) || (buffer[4] != END_FRAME) ||
                    (CalculateChecksum(buffer, 1, 2) != buffer[3]) || (address != buffer[2])) {
                    retVal = TipoTramaPROCOME.INVALID_FRAME;
                } else {
                    retVal = TipoTramaPROCOME.VALID_SHORTFRAME;
                }
            } else if(buffer[0] == START_LONGFRAME) {
                if((buffer[0] != buffer[3]) || (buffer[1] != buffer[2]) || (buffer[length - 1] != END_FRAME) ||
                    (buffer[length - 2] != CalculateChecksum(buffer, 4, length - LONG_HEADER_PLUS_TAIL_LENGTH_NO_C_NO_ADD)) ||
                    (buffer[1] != (byte)(length - LONG_HEADER_PLUS_TAIL_LENGTH_NO_C_NO_ADD)) ||
                    (address != buffer[5])) {
                    retVal = TipoTramaPROCOME.INVALID_FRAME;
                } else {
                    retVal = TipoTramaPROCOME.VALID_LONGFRAME;
                }
            } else {
                retVal = TipoTramaPROCOME.INVALID_FRAME;
            }
            return retVal;
        }

        /// <summary>
        /// End-of-frame test the port calls while reading, with the bytes received so far. It
        /// answers no_completado until enough bytes exist. It answers rx_bien once a short frame
        /// has 5 bytes ending in 0x16, or a long frame has L + 6 bytes ending in 0x16. It answers
        /// rx_mal for an unknown start byte or a wrong end byte. For long frames, a mismatched
        /// second L or second start byte is flagged as soon as those bytes arrive. headerSize
        /// shifts every position past a prefix.
        /// </summary>
        private StatusLeido TestFinFrame(byte[] buffer, int num_bytes_rx, int headerSize = 0) {
            StatusLeido retVal = StatusLeido.no_completado;
            if(num_bytes_rx <= 0) {
                retVal = StatusLeido.no_completado;
            } else {
                switch(buffer[headerSize]) {
                    case START_SHORTFRAME:
                    if(num_bytes_rx >= (SHORT_FRAME_LENGTH + headerSize)) {
                        if(buffer[SHORT_FRAME_LENGTH - 1 + headerSize] == END_FRAME) {
                            retVal = StatusLeido.rx_bien;
                        } else {
                            retVal = StatusLeido.rx_mal;
                        }
                    }
                    break;
                    case START_LONGFRAME:
                    if(num_bytes_rx >= (3 + headerSize)) {
                        if(buffer[2 + headerSize] != buffer[1 + headerSize]) {
                            retVal = StatusLeido.rx_mal;
                        }
                    }
                    if(num_bytes_rx >= (4 + headerSize)) {
                        if(buffer[3 + headerSize] != START_LONGFRAME) {
                            retVal = StatusLeido.rx_mal;
                        }
                    }
                    if(num_bytes_rx >= (6 + headerSize)) {
                        if(num_bytes_rx >= (buffer[1 + headerSize] + 6 + headerSize)) {
                            if(buffer[buffer[1 + headerSize] + 6 - 1 + headerSize] == END_FRAME) {
                                retVal = StatusLeido.rx_bien;
                            } else {
                                retVal = StatusLeido.rx_mal;
                            }
                        }
                    }
                    break;
                    default:
                    retVal = StatusLeido.rx_mal;
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Same test with every position shifted past the 10-byte prefix of ZIVSCU LAN frames.
        /// </summary>
        private StatusLeido TestFinFrameWithSCULANHeader(byte[] buffer, int num_bytes_rx, int offset = 0) {
            return TestFinFrame(buffer, num_bytes_rx,
                10); //Extra 10 bytes length header in back2ba frames over sculan
        }

        /// <summary>
        /// Fills in the txBuffer with the long frame data
        /// </summary>
        /// <param name="ctrl"></param>
        private void RellenaTramaV(byte ctrl) {
            // Writes the long frame into txBuffer in this order: start, L = data + 8 twice, start,
            // control, address, the six ASDU header bytes, the data from index 12, the checksum
            // over L bytes from index 4, and the end byte. Control always gets 0x40 and gets fcb
            // only when bit 0x10 is set. For the two-byte activation command L is 10, the checksum
            // sits at 14 and the end byte at 15.
            txBuffer[0] = START_LONGFRAME;
            txBuffer[1] = (byte)(GenASDUTX.u8LongDatos + LONG_FRAME_HEADER_PLUS_TAIL_LENGTH);
            txBuffer[2] = txBuffer[1];
            txBuffer[3] = START_LONGFRAME;
            ctrl |= 0x40;
            if((ctrl & 0x10) != 0) {
                ctrl |= fcb;
            }
            txBuffer[4] = ctrl;
            // The common address goes into both the link address field and the ASDU header.
            txBuffer[5] = GenASDUTX.u8ComAddress;
            txBuffer[6] = GenASDUTX.u8nASDU;
            txBuffer[7] = GenASDUTX.u8VSQ;
            txBuffer[8] = GenASDUTX.u8COT;
            txBuffer[9] = GenASDUTX.u8ComAddress;
            txBuffer[10] = GenASDUTX.u8FUN;
            txBuffer[11] = GenASDUTX.u8INF;
            if((GenASDUTX.Datos != null) && (GenASDUTX.u8LongDatos > 0)) {
                Array.Copy(GenASDUTX.Datos, 0, txBuffer, 12, GenASDUTX.u8LongDatos);
            }
            txBuffer[12 + GenASDUTX.u8LongDatos] = CalculateChecksum(txBuffer, 4, txBuffer[1]);
            txBuffer[13 + GenASDUTX.u8LongDatos] = END_FRAME;
        }

        /// <summary>
        /// Fills the txBuffer with the short frame data 
        /// </summary>
        /// <param name="ctrl"></param>
        private void RellenaTramaF(byte ctrl) {
            // Writes the 5-byte short frame. Example: ctrl 0x5B with fcb 0x20 becomes 0x7B, and
            // address 1 then gives checksum 0x7C.
            txBuffer[0] = START_SHORTFRAME;
            ctrl |= 0x40;
            if((ctrl & 0x10) != 0) {
                ctrl |= fcb;
            }
            txBuffer[1] = ctrl;
            txBuffer[2] = Convert.ToByte(address);
            txBuffer[3] = CalculateChecksum(txBuffer, 1, 2);
            txBuffer[4] = END_FRAME;
        }

        /// <summary>
        /// Normalizes the configName extracted from the relay into a valid Windows Filename
        /// </summary>
        /// <param name="configName">ConfigName in the relay</param>
        /// <param name="configVersion">Configuration Version as Major*100 + Minor</param>
        /// <param name="configChecksum">CRC16 of the whole configuration profile</param>
        /// <returns>Normalized filename in the format configName_xx.yy_vvvv</returns>
        private static string NormalizedConfigName(string configName, UInt16 configVersion, UInt16 configChecksum) {
            // Builds name_MM.mm_checksum from the stored configuration data. "LINE1" with version
            // 312 and checksum 4660 gives "LINE1_03.12_4660", and version 5 gives "00.05". A name
            // that cleans down to nothing returns empty, which RequestConfiguration treats as no
            // stored configuration.
            string versionString;
            int versionMajor = configVersion / 100;
            int versionMinor = configVersion % 100;
            versionString = versionMajor.ToString("00") + "." + versionMinor.ToString("00");
            // Remove not suitable characters from filename
            configName = RemoveInvalidCharsFromString(configName);
            if(String.IsNullOrEmpty(configName)) {
                return string.Empty;
            }
            return configName + "_" + versionString + "_" + configChecksum.ToString();
        }

        /// <summary>
        /// Keeps only word characters, dots, @ and hyphens, so "Bay 1/A" becomes "Bay1A". A null
        /// input makes Regex.Replace throw, and the result is an empty string.
        /// </summary>
        private static string RemoveInvalidCharsFromString(string strIn) {
            // Replace invalid characters with empty strings.
            try {
                return Regex.Replace(strIn, @"[^\w\.@-]", "");
            }
            catch(Exception) {
                return string.Empty;
            }

        }
        #endregion

        /// <summary>
        /// Función para mostrar mensajes en el log de comunicación
        /// </summary>
        /// <param name="format">The format of the message</param>
        /// <param name="argd">The message to be outputted</param>
        private void UpdateLog(String format, params object[] argd) {
            // Shows a message in CommsLog, copies it to the file log and raises ProgressChanged. A
            // byte array as first argument is dumped as hex pairs like 68-0A-0A, limited to the
            // count in the second argument and prefixed by the third. Any other arguments go
            // through String.Format. A call with no arguments does nothing.
            if(argd.Length > 0) {
                if(argd[0] is byte[]) {
                    if(argd.Length > 1) {
                        if(argd.Length > 2) {
                            CommsLog = argd[2].ToString() + BitConverter.ToString(argd[0] as byte[], 0, Convert.ToUInt16(argd[1]));
                        } else {
                            CommsLog = BitConverter.ToString(argd[0] as byte[], 0, Convert.ToUInt16(argd[1]));
                        }
                    } else {
                        CommsLog = BitConverter.ToString(argd[0] as byte[]);
                    }
                } else {
                    CommsLog = String.Format(format, argd);
                }
                AddToLogFile("{0}", CommsLog);
                if (ProgressChanged != null)
                    ProgressChanged(this, null);

            }
        }

        /// <summary>
        /// Función para mostrar mensajes en el log interno
        /// </summary>
        /// <param name="format">The format of the message</param>
        /// <param name="argd">The message to be outputted</param>
        private void AddToLogFile(String format, params object[] argd) {
            // Same argument rules as UpdateLog, but only pushes to CYMEMEX_Log. With a string
            // first argument only {0} is formatted, so a call like ("{0}", "Respond NAK",
            // rxBuffer, 5) logs just the text. With no arguments nothing is pushed.
            if(argd.Length > 0) {
                if(argd[0] is byte[]) {
                    if(argd.Length > 1) {
                        if(argd.Length > 2) {
                            Cymemex.Common.ResourceLibrary.CYMEMEX_Log.PushLog(argd[2].ToString() + BitConverter.ToString(argd[0] as byte[], 0, Convert.ToUInt16(argd[1])));
                        } else {
                            Cymemex.Common.ResourceLibrary.CYMEMEX_Log.PushLog(BitConverter.ToString(argd[0] as byte[], 0, Convert.ToUInt16(argd[1])));
                        }
                    } else {
                        Cymemex.Common.ResourceLibrary.CYMEMEX_Log.PushLog(BitConverter.ToString(argd[0] as byte[]));
                    }
                } else {
                    Cymemex.Common.ResourceLibrary.CYMEMEX_Log.PushLog(String.Format(format, argd));
                }
            }
        }

        /// <summary>
        /// Updates the ProgressBar with the relevant information
        /// </summary>
        /// <param name="message"></param>
        /// <param name="percentage"></param>
        private String UpdateProgressBar(String message, int percentage) {
            // Sets the percentage and the detail text, raises ProgressChanged and returns the
            // detail.
            ProgressPercentage = percentage;
            CommsDetail = message;
            OnProgressChanged();
            return CommsDetail;
        }

        /// <summary>
        /// Unpacks the long frame in rxBuffer into GenASDURX: type at 6, VSQ 7, COT 8, common
        /// address 9, FUN 10, INF 11, and L − 8 data bytes from 12. L = 10 gives two data bytes. An
        /// L below 8 makes Convert.ToByte throw into the caller's catch.
        /// </summary>
        private void ExtraerASDURX() {
            GenASDURX.u8nASDU = rxBuffer[6];
            GenASDURX.u8VSQ = rxBuffer[7];
            GenASDURX.u8COT = rxBuffer[8];
            GenASDURX.u8ComAddress = rxBuffer[9];
            GenASDURX.u8FUN = rxBuffer[10];
            GenASDURX.u8INF = rxBuffer[11];
            GenASDURX.u8LongDatos = Convert.ToByte(rxBuffer[1] - LONG_FRAME_HEADER_PLUS_TAIL_LENGTH);
            GenASDURX.Datos = new byte[GenASDURX.u8LongDatos];
            Array.Copy(rxBuffer, 12, GenASDURX.Datos, 0, GenASDURX.u8LongDatos);
        }

        /// <summary>
        /// Resets GenASDUTX for a new request with FUN and INF at 0. The data is cleared so an
        /// earlier payload is not sent again.
        /// </summary>
        internal void BuildASDUHeader(byte asdu, byte vsq, byte cot) {
            GenASDUTX.u8nASDU = asdu;
            GenASDUTX.u8VSQ = vsq;
            GenASDUTX.u8COT = cot;
            GenASDUTX.u8FUN = 0;
            GenASDUTX.u8INF = 0;
            GenASDUTX.u8ComAddress = Convert.ToByte(address);
            GenASDUTX.u8LongDatos = 0;
            GenASDUTX.Datos = null;
        }

        /// <summary>
        /// Same reset with explicit FUN and INF; every request built in this class uses this form.
        /// </summary>
        internal void BuildASDUHeader(byte asdu, byte vsq, byte cot, byte fun, byte inf) {
            GenASDUTX.u8nASDU = asdu;
            GenASDUTX.u8VSQ = vsq;
            GenASDUTX.u8COT = cot;
            GenASDUTX.u8FUN = fun;
            GenASDUTX.u8INF = inf;
            GenASDUTX.u8ComAddress = Convert.ToByte(address);
            GenASDUTX.u8LongDatos = 0;
            GenASDUTX.Datos = null;
        }

        /// <summary>
        /// Composes the control byte from the function code, FCV, fcb and the PRM bit and returns
        /// it through Cntrl. The structure and its checksum stay local. The caller sends the
        /// control byte with TransmitFrameF, which builds its own frame. Returns the structure
        /// size.
        /// </summary>
        private ushort CreateFT1_2F(byte address, byte fun, byte fcv, byte fcb, ref string msg, ref byte Cntrl) {
            FT1_2f reqStruct = new FT1_2f();
            reqStruct.Start1 = 0x68;
            reqStruct.Cntrl = fun;
            reqStruct.Cntrl |= fcv;     //max values of fcb and fcv must be 1.
            reqStruct.Cntrl |= fcb;
            reqStruct.Cntrl |= PROCOMEConstants.bitTypesDicco["PRM"];
            reqStruct.Address = address;
            reqStruct.Lrc = CalculateChecksum(TypeConversions.StringToByteArray(Encoding.ASCII, reqStruct.ToString()),
                                            2, Marshal.SizeOf(reqStruct) - 2);
            reqStruct.End = END_FRAME;
            Cntrl = reqStruct.Cntrl;

            getBytes(reqStruct);

            return (ushort)(Marshal.SizeOf(reqStruct));
        }

        /// <summary>
        /// Checks than the received ASDU contains the expected fields
        /// </summary>
        /// <param name="nASDU"></param>
        /// <param name="nCOT"></param>
        /// <returns></returns>
        private SalidaSNDCFMREQRSP Comprueba(int nASDU, int nCOT) {
            // Compares the received type and COT with the expected values. -1 skips a field, as
            // SendPasswordIfRequested does for COT.
            if((nASDU != -1) && (GenASDURX.u8nASDU != nASDU))
                return SalidaSNDCFMREQRSP.asduKO;
            if((nCOT != -1) && (GenASDURX.u8COT != nCOT))
                return SalidaSNDCFMREQRSP.cotKO;
            return SalidaSNDCFMREQRSP.ok;
        }

        /// <summary>
        /// Checks that the received ASDU is the expected one and contains the fun, inf, vsq and cot expected values
        /// </summary>
        /// <param name="nASDU"></param>
        /// <returns></returns>
        private SalidaSNDCFMREQRSP CompruebaEASDU(byte nASDU) {
            // The type must match first; the remaining fields are then checked against the table
            // entry for that type.
            if(GenASDURX.u8nASDU != nASDU) {
                return SalidaSNDCFMREQRSP.asduKO;
            }
            return CompruebaEASDU();
        }

        /// <summary>
        /// Checks if VSQ, FUN, COT, INF and other informations about the received ASDU fields are correct.
        /// This bits are recorded in the structure asduVsqFunCotInf_dicco
        /// </summary>
        /// <returns></returns>
        private SalidaSNDCFMREQRSP CompruebaEASDU() {  //Name originally CompruebaEasdu but 'a' is no distinguible by its size
            // Looks up the expected fields for the received type and checks those selected by
            // DataToCheckMask: bit 0 VSQ, bit 1 COT, bit 2 FUN, bit 3 INF. It returns the first
            // mismatch, so a mask of 0x05 checks only VSQ and FUN.
            PROCOMEConstants.EASDU_Info asduInfo = PROCOMEConstants.EASDU_VsqFunCotInf_Dicco[GenASDURX.u8nASDU];
            if((((asduInfo.DataToCheckMask) >> 0) & 0x01) != 0) //vsq
            {
                if(asduInfo.Vsq != GenASDURX.u8VSQ) {
                    return SalidaSNDCFMREQRSP.vsqKO;
                }
            }
            if((((asduInfo.DataToCheckMask) >> 1) & 0x01) != 0) //cot
            {
                if(asduInfo.Cot != GenASDURX.u8COT) {
                    return SalidaSNDCFMREQRSP.cotKO;
                }
            }
            if((((asduInfo.DataToCheckMask) >> 2) & 0x01) != 0) //fun
            {
                if(asduInfo.Fun != GenASDURX.u8FUN) {
                    return SalidaSNDCFMREQRSP.funKO;
                }
            }
            if((((asduInfo.DataToCheckMask) >> 3) & 0x01) != 0) //inf
            {
                if(asduInfo.Inf != GenASDURX.u8INF) {
                    return SalidaSNDCFMREQRSP.infKO;
                }
            }
            return SalidaSNDCFMREQRSP.ok;
        }

        /// <summary>
        /// Checks if the modelId received from the relay is the same that the currentIdentifier
        /// that we know the relay should have
        /// </summary>
        /// <param name="modelId"></param>
        /// <returns></returns>
        private bool IsValidIdentifier(string modelId) {
            // Cleans the reported identifier with RemoveInvalidCharsFromString and compares it
            // case-sensitively with currentIEdIdentifier, so "AB-12 x" matches only "AB-12x". On a
            // mismatch LastError names both values.
            bool retVal = true;
            modelId = RemoveInvalidCharsFromString(modelId).Trim();
            if(modelId != currentIEdIdentifier) {
                LastError = UITextLookupConverter.Traduccion("Invalid Identifier") + " " + UITextLookupConverter.Traduccion("Current Identifier") + ": " + currentIEdIdentifier
                    + "; " + UITextLookupConverter.Traduccion("Received Identifier") + ": " + modelId;
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Checks if the version/checksum received from the relay in the reported Functional Profile data
        /// is the same that we recorded in our compatibleCRCs. If not, we cannot transmit the configuration
        /// to the device as it might not support it.
        /// </summary>
        /// <returns></returns>
        private bool IsValidVersion() {
            // Fetches the profile checksum and accepts it only if compatibleChecksums lists it. A
            // failed request leaves 0, which passes only if 0 is listed.
            UInt16 version = 0;
            if(RequestRelaySWInformationData(ref version)) {
                if(compatibleChecksums != null && compatibleChecksums.Contains(version)) {
                    return true;
                }
            }
            LastError = UITextLookupConverter.Traduccion("The checksum of the profile doesnot correspond to the one received from the relay");
            return false;
        }

        #region Auxiliary functions
        /// <summary>
        /// Copies the structure's unmanaged layout into a byte array through a temporary HGlobal
        /// block, which is freed before returning.
        /// </summary>
        byte[] getBytes(FT1_2f str) {
            int size = Marshal.SizeOf(str);
            byte[] arr = new byte[size];
            IntPtr ptr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(str, ptr, true);
            Marshal.Copy(ptr, arr, 0, size);
            Marshal.FreeHGlobal(ptr);
            return arr;
        }

        //T_ConexionConfiguracion
        private void BuildPasswordTxASDU(byte fillingChar) {
            // Builds ASDU 116 with the 8-byte password field: the password bytes, truncated to 8,
            // then fillingChar up to 8 bytes. An empty password sends eight 0x20 bytes whatever
            // fillingChar is.
            BuildASDUHeader(0x74, 0x81, 0x74, 0xFF, 0x00);//angular=74h,116
            GenASDUTX.u8LongDatos = Convert.ToByte(LG_CLAVE_PROCOME);
            GenASDUTX.Datos = new byte[LG_CLAVE_PROCOME];
            if (string.IsNullOrEmpty(password)) {
                GenASDUTX.Datos = Enumerable.Repeat((byte)0x20, LG_CLAVE_PROCOME).ToArray();
            } else {
                var passwordBytes = password.ConvertFromString2Bytes();
                for(int i = 0; i<LG_CLAVE_PROCOME; i++) {
                    if(passwordBytes.Length <= i) {
                        GenASDUTX.Datos[i] = fillingChar;
                    } else {
                        GenASDUTX.Datos[i] = passwordBytes[i];
                    }
                }
            }
        }

        //T_ConexionConfiguracion
        private void BuildUserPasswordTxASDU(byte fillingChar) {
            // Builds ASDU 216 with 64 data bytes: user in 0..31 and password in 32..63. Each is
            // truncated or padded with fillingChar, or filled with 0x20 when empty. i ends at 32
            // after the user loop and offsets the password.
            int i = 0;
            BuildASDUHeader(0xD8, 0x81, 0xD8, 0xFF, 0x00);//angular=216,D8h
            GenASDUTX.u8LongDatos = Convert.ToByte(LG_USER_PROCOME + LG_PASSWD_PROCOME);
            GenASDUTX.Datos = new byte[LG_USER_PROCOME + LG_PASSWD_PROCOME];
            if (string.IsNullOrEmpty(user)) {
                for(i = 0; i < LG_USER_PROCOME; i++) {
                    GenASDUTX.Datos[i] = 0x20;
                }
            } else {
                var usuarioBytes = user.ConvertFromString2Bytes();
                for(i = 0; i < LG_USER_PROCOME; i++) {
                    if(usuarioBytes.Length <= i) {
                        GenASDUTX.Datos[i] = fillingChar;
                    } else {
                        GenASDUTX.Datos[i] = usuarioBytes[i];
                    }
                }
            }
            if(string.IsNullOrEmpty(password)) {
                for(int j = 0; j < LG_PASSWD_PROCOME; j++) {
                    GenASDUTX.Datos[i+j] = 0x20;
                }
            } else {
                var clave = password.ConvertFromString2Bytes();
                for(int j = 0; j < LG_PASSWD_PROCOME; j++) {
                    if(clave.Length <= j) {
                        GenASDUTX.Datos[i+j] = fillingChar;
                    } else {
                        GenASDUTX.Datos[i+j] = clave[j];
                    }
                }
            }
        }

        /// <summary>
        /// Writes the received bytes to a path chosen by FileDialogs.CheckPathAndChangeFileName and
        /// reports the chosen name back through fileName. It then runs GZip.Decompress on that
        /// file. Any failure is logged and returns false.
        /// </summary>
        private bool ExtractAndDescompressFile(byte[] rxData, string filePath, ref string fileName) {
            try {
                var finalFileName = FileDialogs.CheckPathAndChangeFileName(filePath, fileName, null);
                fileName = Path.GetFileName(finalFileName);
                using(FileStream fs = new FileStream(finalFileName, FileMode.Create)) {
                    fs.Write(rxData, 0, rxData.Length);
                    fs.Close();
                }
                //Decompress the file
                GZip.Decompress(finalFileName);
            } catch(Exception ex) {
                UpdateLog("{0}", (UITextLookupConverter.Traduccion("Exception retrieving the configuration") + " " + ex.Message));
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Treats a port as usable if it can be opened, and closes it again at once.
        /// </summary>
        private static bool TestPort(SerialPort port) {
            try {
                port.Open();
            } catch (Exception) {
                return false;
            }
            if(port.IsOpen) {
                port.Close();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lists the serial ports that open within 2 s each, skipping one named Bluetooth, and
        /// orders them with NaturalStringComparer. Each test runs on a task, so a port that blocks
        /// in Open cannot hold the scan past the wait.
        /// </summary>
        public static IEnumerable<string> GetValidPorts() {
            List<string> validPorts = new List<string>();
            foreach(var portName in SerialPort.GetPortNames()) {
                if(portName == "Bluetooth") {
                    continue;
                }

                SerialPort portTest = new SerialPort(portName);
                bool portOk = false;
                var portThread = Task<bool>.Factory.StartNew(() => portOk = TestPort(portTest));
                var allDone = Task.WaitAll(new[] { portThread }, 2000);
                if(allDone && portOk == true) {
                    validPorts.Add(portName);
                }
            }
            return validPorts.OrderBy(p => p, new Cymemex.Common.Infrastructure.IComparers.NaturalStringComparer());
        }

        /// <summary>
        /// Stores serial settings given as text. Int32.Parse throws on bad baud or data-bit text.
        /// The enum parses ignore case and, on failure, leave default(Parity) and
        /// default(StopBits).
        /// </summary>
        public void SetSerialParams(string portName, string baudRate, string parity, string bitsStop, string bitsData) {
            PortName = portName;
            BaudRate = Int32.Parse(baudRate);
            Enum.TryParse<Parity>(parity, true, out Parity);
            Enum.TryParse<StopBits>(bitsStop, true, out BitsStop);
            DataBits = Int32.Parse(bitsData);
        }

        /// <summary>
        /// Chooses the transport from CommsType and opens it; each open path also runs Identifica.
        /// ZIVSCU gets larger buffers first so its 10-byte prefix fits. Unknown types log a message
        /// and return false.
        /// </summary>
        public bool OpenCommsPort() {
            CommsDetail = UITextLookupConverter.Traduccion("Connecting") + "...";
            switch(CommsType) {
                case "DIRECT-RS232-PROCOME":
                return this.OpenCommsSerialPort(false); //WITHOUT MODEM
                case "PSTN-RS232-PROCOME":
                return this.OpenCommsSerialPort(true); //TRUE WITH MODEM, FALSE WITHOUT MODEM
                case "LAN-PROCOME":
                case "TLS-LAN-PROCOME":
                return this.OpenCommsLAN();
                case "ZIVSCU-LAN-PROCOME":
                txBuffer = new byte[MAX_BUF_LENGTH_ZIVSCU_LAN];
                rxBuffer = new byte[MAX_BUF_LENGTH_ZIVSCU_LAN];
                return this.OpenCommsLANSCU();
                case null:
                //If it doesnot have set a communication type, we assume serial port
                return this.OpenCommsSerialPort(false);
                default:
                CommsLog = UITextLookupConverter.Traduccion("Communication mode not supported") + ": " + CommsType;
                return false;
            }
        }

        /// <summary>
        /// Checks a serial link without the full identification. The inter-frame timeout and the
        /// reply timeout are both raised to at least toutK_direct / BaudRate (407 ms at 9600 baud).
        /// The reply timeout is also at least 100 ms. A direct line must answer a link reset and a
        /// class-1 request with a valid ASDU 5. A modem line uses the modem's own TestPort. The
        /// port is closed in finally.
        /// </summary>
        public bool TestSerialPort() {
            bool retVal = false;
            deviceModelId = string.Empty;
            int delayed_timeout = TimeoutFramesMs;
            int timeout = 100;
            try {
                if(TimeoutFramesMs < toutK_direct / BaudRate) {
                    delayed_timeout = toutK_direct / BaudRate;
                }
                if(timeout < toutK_direct / BaudRate) {
                    timeout = toutK_direct / BaudRate;
                }
                if(CommsType == "PSTN-RS232-PROCOME") {
                    puerto = new ModemCYMEMEX(timeout, PortName, BaudRate, Parity, DataBits, BitsStop, Telephone,
                        ModemCmds, delayed_timeout);
                    puerto.DelegadoTestFinFrame = TestFinFrame;
                    puerto.DelegadoTrazas = UpdateLog;
                    retVal = ((ModemCYMEMEX)puerto).TestPort();
                } else {
                    puerto = new SerialPortCYMEMEX(timeout, PortName, BaudRate, Parity, DataBits, BitsStop,
                        delayed_timeout);
                    puerto.DelegadoTestFinFrame = TestFinFrame;
                    puerto.DelegadoTrazas = UpdateLog;
                    if(puerto.OpenPort()) {
                        if(SendResetLink()) {
                            if(RequestData_Class1() == SalidaSNDCFMREQRSP.ok) {
                                retVal = (CompruebaEASDU(5) == SalidaSNDCFMREQRSP.ok);
                            } else {
                                retVal = false;
                            }
                        } else {
                            retVal = false;
                        }
                    } else {
                        retVal = false;
                    }
                }
            }catch(Exception ex)
            {
                CommsLog = UITextLookupConverter.Traduccion("Unable to open port") + ' ' + ex.Message;
                retVal = false;
            } finally {
                puerto.ClosePort();
            }
                return retVal;
        }

        /// <summary>
        /// Opens a direct or modem serial line and identifies the device with retries forced to 1.
        /// The configured count is restored in finally, so later transfers retry normally. Timeouts
        /// are raised to at least toutK / BaudRate, about 4 s for a modem at 9600 baud. Identifica
        /// 0 succeeds, 1 returns false at once, and any other value closes the port.
        /// </summary>
        public bool OpenCommsSerialPort(bool withModem) {
            bool retVal = false;
            deviceModelId = string.Empty;
            int delayed_timeout = TimeoutFramesMs;
            int timeout = Timeout;//If tout_direct/baud > Timeout, this is multiplied by tout_suplemento_trama
            int prevRetries = retries;
            int toutK = toutK_direct;
            if(withModem)
                toutK = toutK_modem;
            retries = 1;
            try {
                if(TimeoutFramesMs < toutK / BaudRate) {
                    delayed_timeout = toutK / BaudRate;
                }
                if(timeout < toutK / BaudRate) {
                    timeout = toutK / BaudRate;
                }
                if(withModem) {
                    serialPort = new ModemCYMEMEX(timeout, PortName, BaudRate, Parity, DataBits, BitsStop, Telephone,
                        ModemCmds, delayed_timeout);
                }
                else {
                    serialPort = new SerialPortCYMEMEX(timeout, PortName, BaudRate, Parity, DataBits, BitsStop,
                        delayed_timeout);
                }
                puerto = serialPort;
                puerto.DelegadoTestFinFrame = TestFinFrame;
                puerto.DelegadoTrazas = UpdateLog;
                if(puerto.OpenPort()) {
                    serialPort.Port.DataReceived += dataReceivedEventHandler;
                    serialPort.Port.ErrorReceived += errorHandler;
                    
                    var identifica = Identifica(ref deviceModelId);
                    switch(identifica) {
                        case 0:
                        if(serialPort.Port.IsOpen) {
                            CommsLog = UITextLookupConverter.Traduccion("Connection established") + ". " + UITextLookupConverter.Traduccion("Relay model") + ": " + RemoveInvalidCharsFromString(deviceModelId) +
                                        " " + UITextLookupConverter.Traduccion("Comms Data") + ": " +
                                        UITextLookupConverter.Traduccion("Port") + ": " + serialPort.Port.PortName + "; " + UITextLookupConverter.Traduccion("Baud") + ": " + serialPort.Port.BaudRate.ToString() +
                                        "; " + UITextLookupConverter.Traduccion("Parity") + ": " + serialPort.Port.Parity.ToString() +
                                        "; " + UITextLookupConverter.Traduccion("BitsStop") + ": " + serialPort.Port.StopBits.ToString() + "; " +
                                        UITextLookupConverter.Traduccion("DataBits") + ": " + serialPort.Port.DataBits.ToString();
                            retVal = true;
                            ProgressChanged(this, null);
                        }
                        break;

                        case 1: //1 - invalid identifier or incompatible version
                            return false;

                        default:
                        if(serialPort.Port.IsOpen) {
                            CommsLog = UITextLookupConverter.Traduccion("Unabled to communicate with the relay") + ". " + UITextLookupConverter.Traduccion("Comms Data") + ": " +
                                    UITextLookupConverter.Traduccion("Port") + ": " + serialPort.Port.PortName + "; " + UITextLookupConverter.Traduccion("Baud") + ": " + serialPort.Port.BaudRate.ToString() +
                                    "; " + UITextLookupConverter.Traduccion("Parity") + ": " + serialPort.Port.Parity.ToString() +
                                    "; " + UITextLookupConverter.Traduccion("BitsStop") + ": " + serialPort.Port.StopBits.ToString() + "; " +
                                    UITextLookupConverter.Traduccion("DataBits") + ": " + serialPort.Port.DataBits.ToString();
                            puerto.ClosePort();
                            ProgressChanged(this, null);
                        }
                        break;
                    }
                } else {
                    CommsLog = UITextLookupConverter.Traduccion("Invalid port") + ": " + serialPort.Port.PortName;
                    ProgressChanged(this, null);
                }
            }
            catch(Exception ex) {
                CommsLog = UITextLookupConverter.Traduccion("Unable to open port") + " " + ex.Message;
                retVal = false;
            } finally {
                ProgressChanged(this, null);
                retries = prevRetries;
            }
            return retVal;
        }

        /// <summary>
        /// Opens a TCP or TLS socket and identifies the device. On failure the port is closed and
        /// the previous CommsLog text is appended to the error. No end-of-frame test is set here;
        /// ConnectAndTransmit and ConnectAndRequestConfig install TestFinFrame when it is missing.
        /// </summary>
        public bool OpenCommsLAN() {
            bool retVal = false;
            deviceModelId = string.Empty;
            var socketPort = new SocketCYMEMEX(Timeout, ipAddress, isTLS, LanPort, TimeoutFramesMs);
            puerto = socketPort;
            puerto.DelegadoTrazas = UpdateLog;
            if(retVal = puerto.OpenPort()) {
                if(Identifica(ref deviceModelId) > 0) {
                    CommsLog = UITextLookupConverter.Traduccion("Unabled to communicate with the relay") + " " 
                        + CommsLog;
                    puerto.ClosePort();
                    retVal = false;
                } else {
                    CommsLog = UITextLookupConverter.Traduccion("Connection established") + ". " + UITextLookupConverter.Traduccion("Relay model") + ": " + RemoveInvalidCharsFromString(deviceModelId);
                    retVal = true;
                }
                ProgressChanged(this, null);
            }
            return retVal;
        }


        /// <summary>
        /// Same as OpenCommsLAN for the ZIVSCU socket, whose end-of-frame test skips the 10-byte
        /// prefix.
        /// </summary>
        public bool OpenCommsLANSCU() {
            bool retVal = false;
            deviceModelId = string.Empty;
            
            var scuLanPort = new SocketZIVSCU(Timeout, ipAddress, LanPort, TimeoutFramesMs);
            puerto = scuLanPort;
            puerto.DelegadoTestFinFrame = TestFinFrameWithSCULANHeader;
            puerto.DelegadoTrazas = UpdateLog; //This is only to display in the communications log and should not be needed as there is the DelegadoTrazasFichero which
            //provides with additional information as the comms trace
            if(retVal = puerto.OpenPort()) {
                if(Identifica(ref deviceModelId) > 0) {
                    CommsLog = UITextLookupConverter.Traduccion("Unabled to communicate with the relay") + " "
                        + CommsLog;
                    puerto.ClosePort();
                    retVal = false;
                } else {
                    CommsLog = UITextLookupConverter.Traduccion("Connection established") + ". " + UITextLookupConverter.Traduccion("Relay model") + ": " + RemoveInvalidCharsFromString(deviceModelId);
                    retVal = true;
                }
                ProgressChanged(this, null);
            }
            return retVal;
        }

        /// <summary>
        /// Serial data event: recomputes the percentage from BytesSent and TotalBytesToSend,
        /// skipping it when the total is 0 to avoid dividing by zero. It also copies CommsDetail
        /// into Status.
        /// </summary>
        private void dataReceivedEventHandler(object sender, SerialDataReceivedEventArgs args) {
            if(TotalBytesToSend > 0) {
                ProgressPercentage = 100*BytesSent/TotalBytesToSend;
            }
            Status = CommsDetail;
            ProgressChanged(this, args);
        }

        /// <summary>
        /// Serial error event: drops both port buffers so the next exchange starts empty.
        /// </summary>
        private void errorHandler(object sender, SerialErrorReceivedEventArgs args) {
            if(sender is SerialPort) {
                (sender as SerialPort).DiscardInBuffer();
                (sender as SerialPort).DiscardOutBuffer();
            }
            ProgressChanged(this, null);
        }

        private string _status;
        public string Status {
            get { return _status; }
            private set {
                // Non-empty values pass through RemoveLineJumps before being stored.
                if (!String.IsNullOrEmpty(value)) {
                    _status = value.RemoveLineJumps();
                } else {
                    _status = value;
                }
            }
        }

        private double _bytesSent;
        /// <summary>
        /// Counts bytes for the progress bar in both directions: the offset sent for uploads and
        /// the segment bytes received for downloads.
        /// </summary>
        public double BytesSent {
            get { return _bytesSent; }
            private set {
                _bytesSent = value;
            }
        }
        private double _totalBytesToSend;
        /// <summary>
        /// Denominator for progress in both directions. It is set per part on upload and from the
        /// first segment on download.
        /// </summary>
        public double TotalBytesToSend {
            get {
                return _totalBytesToSend;
            }
            private set {
                _totalBytesToSend = value;
            }
        }

        public string FileOnProcess { get; private set; }
        public double ProgressPercentage { get; private set; }
        public String DataTransfered { get; private set; }

        #region Event Subscriptions
        public void OnProgressChanged() {
            // Copies the delegate to a local before the null check, so an unsubscribe between the
            // check and the call cannot cause a null invocation.
            EventHandler ProgressChangedEvent = ProgressChanged;
            if (ProgressChangedEvent != null)
                ProgressChangedEvent(this, EventArgs.Empty);
        }
        public void OnFileTransferStarted() {
            EventHandler FileTransferStartedEvent = FileTransferStarted;
            if (FileTransferStartedEvent != null)
                FileTransferStartedEvent(this, EventArgs.Empty);
        }
        public void OnFileTransferCompleted() {
            // Raises FileTransferCompleted and then closes the port, so it must be the last call
            // of a transfer.
            EventHandler FileTransferCompletedEvent = FileTransferCompleted;
            if (FileTransferCompletedEvent != null)
                FileTransferCompletedEvent(this, EventArgs.Empty);
            puerto.ClosePort();
        }
        #endregion
    }
}
