using System.Collections.Generic;

namespace Procome
{
    class PROCOMEConstants
    {
        /// <summary>
        /// These strings hold the same four frame control bytes as controlCharTypesDicco, in
        /// textual form, for code that works with hex text rather than byte values.
        /// </summary>
        public const string SC68H = "0x68";
        public const string SC10H = "0x10";
        public const string SC16H = "0x16";
        public const string SCE5H = "0xE5";

        #region ASDU CONSTANTS

        /// <summary>
        /// A byte cannot hold more than 255, so this is also the upper limit of u8LongDatos.
        /// </summary>
        public const byte MAX_DATALENGTH = 255;

        #region ASDU NUMEROS

        /// <summary>
        /// E_ names and M_ names share the same numbers for most types, so a type number alone does
        /// not tell the direction; only the constant name used does.
        /// </summary>
        internal const byte E_ASDU1 = 1;
        internal const byte E_ASDU2 = 2;
        internal const byte E_ASDU3 = 3;
        internal const byte E_ASDU4 = 4;
        internal const byte E_ASDU5 = 5;
        internal const byte E_ASDU6 = 6;
        /// <summary>
        /// M_ASDU6 has the same value as E_ASDU6, so both directions of the clock message share
        /// type 6.
        /// </summary>
        internal const byte M_ASDU6 = 6;                            // Reloj

        internal const byte E_ASDU8 = 8;
        internal const byte E_ASDU9 = 9;
        internal const byte E_ASDU23 = 23;                          // Actualización Cambio de Ajustes en Estado
        internal const byte E_ASDU26 = 26;                          // Oscilografía
        internal const byte E_ASDU27 = 27;
        internal const byte E_ASDU28 = 28;
        internal const byte E_ASDU29 = 29;
        internal const byte E_ASDU30 = 30;
        internal const byte E_ASDU31 = 31;

        internal const byte M_ASDU7 = 7;
        internal const byte M_ASDU20 = 20;
        internal const byte M_ASDU24 = 24;
        internal const byte M_ASDU25 = 25;

        internal const byte E_ASDU65 = 65;
        internal const byte M_ASDU65 = 65;
        internal const byte E_ASDU66 = 66;
        internal const byte M_ASDU66 = 66;
        internal const byte M_ASDU67 = 67;

        internal const byte E_ASDU68 = 68;                          // LOGIN
        internal const byte M_ASDU68 = 68;                          // LOGIN
        internal const byte E_ASDU69 = 69;                          // Relación de tablas en el equipo
        internal const byte M_ASDU69 = 69;                          // Relación de tablas en el equipo
        internal const byte E_ASDU70 = 70;                          // Estados del equipo
        internal const byte M_ASDU70 = 70;                          // Estados del equipo
        internal const byte E_ASDU71 = 71;                          // Solicitud de Sucesos
        internal const byte M_ASDU71 = 71;                          // Solicitud de Sucesos
        internal const byte E_ASDU72 = 72;                          // Sucesos
        internal const byte M_ASDU72 = 72;                          // Sucesos
        internal const byte E_ASDU74 = 74;                          // Solicitud de faltas
        internal const byte M_ASDU74 = 74;                          // Solicitud de faltas
        internal const byte E_ASDU75 = 75;                          // Envío de faltas
        internal const byte M_ASDU75 = 75;                          // Envío de faltas
        internal const byte E_ASDU77 = 77;                          // Solicitar medidas instantáneas
        internal const byte M_ASDU77 = 77;                          // Solicitar medidas instantáneas
        internal const byte E_ASDU78 = 78;                          // Histórico de medidas
        internal const byte M_ASDU78 = 78;                          // Histórico de medidas

        internal const byte E_ASDU100 = 100;                        // Datos para control
        internal const byte M_ASDU100 = 100;                        // Datos para control
        internal const byte E_ASDU101 = 101;                        // Contadores
        internal const byte M_ASDU101 = 101;                        // Contadores
        internal const byte E_ASDU103 = 103;                        // Estado de las E/S digitales para Control
        internal const byte M_ASDU103 = 103;                        // Estado de las E/S digitales para Control
        internal const byte E_ASDU110 = 110;
        internal const byte M_ASDU110 = 110;
        internal const byte E_ASDU111 = 111;
        internal const byte M_ASDU111 = 111;

        internal const byte E_ASDU112 = 112;
        internal const byte M_ASDU112 = 112;
        internal const byte E_ASDU113 = 113;
        internal const byte M_ASDU113 = 113;

        internal const byte E_ASDU116 = 116;
        internal const byte M_ASDU116 = 116;

        internal const byte E_ASDU120 = 120;
        internal const byte M_ASDU120 = 120;
        internal const byte E_ASDU121 = 121;
        internal const byte M_ASDU121 = 121;

        internal const byte M_ASDU123 = 123;                        // Activación de opciones de control (selección, ejecución o cancelación de comandos)
        internal const byte E_ASDU127 = 127;                        // Estado del equipo Petición general
        internal const byte M_ASDU127 = 127;                        // Estado del equipo Transmisión de estado del equipo pedido por periferico

        internal const byte M_ASDU150 = 150;
        internal const byte E_ASDU151 = 151;                        // Borrar oscilografías
        internal const byte M_ASDU152 = 152;
        internal const byte E_ASDU153 = 153;                        // Imprimir oscilografías
        internal const byte E_ASDU155 = 155;                        // Envío de Log
        internal const byte E_ASDU156 = 156;                        // Confirmar log

        internal const byte E_ASDU179 = 179;                        // Solicitar los archivos necesarios para cargar las utilidades.
        internal const byte M_ASDU179 = 179;                        // Contiene la información de los archivos para actualizar su software en cliente(T103).
        internal const byte E_ASDU180 = 180;                        // ASDU de aviso de una orden de carga
        internal const byte M_ASDU180 = 180;                        // Envio de archivo para la actualizacion del cliente
        internal const byte E_ASDU181 = 181;                        // Transmisión de la set completo de configuración
        internal const byte M_ASDU181 = 181;                        // Fichero de configuración
        internal const byte E_ASDU182 = 182;                        // Envío del fichero base de configuración comprimido
        internal const byte E_ASDU216 = 216;
        internal const byte M_ASDU216 = 216;
        internal const byte E_ASDU220 = 220;
        internal const byte M_ASDU220 = 220;

        internal const byte M_ASDU183 = 183;                        // Solicitud de lectura del fichero de gestión de entradas digitales
        internal const byte E_ASDU223 = 223;                        // Pregunta al relé si está habilitada la Lógica Programable.
        internal const byte M_ASDU223 = 223;                        // Contestación al ASDU de estado de la LP
        internal const byte E_ASDU224 = 224;                        // Orden de Borrar datos del editor de lógicas
        internal const byte M_ASDU224 = 224;
        internal const byte E_ASDU225 = 225;                        // Estado del equipo Petición general
        internal const byte M_ASDU225 = 225;                        // Estado del equipo Transmisión de estado del equipo pedido por periferico
        internal const byte E_ASDU226 = 226;                        // Orden de Borrado de faltas asociado a las faltas en extenso
        internal const byte M_ASDU226 = 226;                        // Transmisión de faltas extendidas
        internal const byte E_ASDU227 = 227;

        internal const byte E_ASDU79 = 79;                          // Descripción del contenido del registro del Sistema de Oscilografía
        internal const byte M_ASDU79 = 79;                          // Descripción del contenido del registro del Sistema de Oscilografía
        internal const byte E_ASDU80 = 80;                          // Recopila parámetros del registro del Sistema de Oscilografía
        internal const byte M_ASDU80 = 80;                          // Recopilación de parámetros del registro del Sistema de Oscilografía

        internal const byte E_ASDU228 = 228;                        // Petición de Oscilografía en los ajustes en extenso == ASDU10
        internal const byte M_ASDU228 = 228;                        // Transmisión del fichero de Oscilografía en los ajustes en extenso == ASDU10

        internal const byte E_ASDU229 = 229;                        // Recopilación de los parámetros del registro del Sistema de Oscilografía en los ajustes en extenso == ASDU80
        internal const byte M_ASDU229 = 229;                        // Envía/Recibe los parámetros del registro del Sistema de Oscilografía en los ajustes en extenso. Casi igual que ASDU80

        internal const byte E_ASDU230 = 230;                       // Petición de Sincrofasores
        internal const byte M_ASDU230 = 230;                       // Envía/Recibe la información de los sincrofasores

        internal const byte E_ASDU231 = 231;                       // Petición de datos
        internal const byte M_ASDU231 = 231;                       // Envía/Recibe la información de los datos
        internal const byte E_ASDU232 = 232;                       // Control de datos
        internal const byte M_ASDU232 = 232;                       // Envía/Recibe la información de control de datos



        #endregion

        #region VSQ

        /// <summary>
        /// 129 is 0x81, which is 1 with the top bit set.
        /// </summary>
        internal const byte VSQ_GENERICO = 129;
        #endregion

        #region COT CONSTANTS
        /// <summary>
        /// COT_ and COTS_ constants share many values, for example 8, 9, 31, 65 and 67 to 80, so a
        /// switch that mixes both sets will not compile where the values collide.
        /// </summary>
        internal const byte COT_SINC = 8;
        internal const byte COT_INTGEN = 9;
        internal const byte COT_COMGEN = 20;
        internal const byte COT_TXPERTU = 31;
        internal const byte COT_TXAJUSTES = 65;										// Transmisión de ajustes
        internal const byte COT_PETAJUSTES = 67;									// Petición de los ajustes
        internal const byte COT_CAMBIOTBL = 68;
        internal const byte COT_PETTABLA = 69;										// Interrogación de tabla
        internal const byte COT_PETESTADIS = 70;									// Solicitud de estados
        internal const byte COT_PETSUCPEN = 71;
        internal const byte COT_PETSUCESOS = 72;									// Petición de Sucesos
        internal const byte COT_PETFALTAPEN = 74;
        internal const byte COT_PETINFFALTA = 75;									// Petición de faltas
        internal const byte COT_PETMEDIPEN = 77;
        internal const byte COT_PETHISTMEDI = 78;									// Petición del historico de medidas
        /// <summary>
        /// 180 is also the value of COT_ENVFICHGEN and COTS_RECONOPRG, and 179 appears as both
        /// COT_PETFICHGEN and COT_INFORMA; comparing against one of these names also matches the
        /// others.
        /// </summary>
        internal const byte COT_CARGAPRG = 180;										// ASDU de aviso de una orden de carga

        internal const byte COT_PETDATCONTROL = 100;								// Petición de los datos de control
        internal const byte COT_PETCONTADORES = 101;								// Petición de los contadores
        internal const byte COT_PETESTCONTROL = 103;
        internal const byte COT_ESCSALDIGI = 110;
        internal const byte COT_ESCSALANALOG = 111;
        internal const byte COT_HABDESENT = 112;
        internal const byte COT_HABDESENTANA = 113;

        internal const byte COT_LOGIN = 116;										// LOGIN al servidor
        internal const byte COT_COMMANDINT = 120;
        internal const byte COT_ORDMANDO = 121;
        internal const byte COT_ORDENBORRAR = 150;									// Solicitar borrado de osc

        internal const byte COT_PETESTGEN = 127;									// Petición del estado del equipo

        /// <summary>
        /// The numbers are crossed against the ASDU numbers: COT_ORDENIMPRIMIR is 152 and
        /// COT_RECORDENBORRAR is 151, while the delete-oscillography ASDU is 151 and the print one
        /// is 153. Use the names as they are in the check table.
        /// </summary>
        internal const byte COT_ORDENIMPRIMIR = 152;
        internal const byte COT_RECORDENBORRAR = 151;
        internal const byte COT_RECORDENIMPRIMIR = 153;
        internal const byte COT_TXSENLOG = 155;										// Envía inf. sobre log
        internal const byte COT_CONFSENLOG = 156;
        internal const byte COT_PETFICHGEN = 179;									// Solicitar los archivos necesarios para cargar las utilidades.
        internal const byte COT_TXCONFIG = 181;										// Transmisión de archivo de configuración
        internal const byte COT_PETCONFIG = 183;

        internal const byte COT_LOGINPASSWD = 216;									// Inserción tipo de acceso y contraseña
        internal const byte COT_PETRT = 220;										// Solicitar Ajustes RT
        internal const byte COT_PETLOGICA = 223;									// Petición Lógica Programable
        internal const byte COT_TXLOGICA = 224;										// Envío Ficheros de Indicaciones Lógica Programable
        internal const byte COT_PETESTEXT = 225;									// Petición Estado extendido del equipo
        internal const byte COT_PETINFFALTAEXT = 226;								// Petición Faltas Extendidas
        internal const byte COT_DESCRIPOSC = 79;									// Descripción Registro Oscilográfico
        internal const byte COT_RECOSC = 80;										// Recopilación Parámetros Registro Oscilográfico
        internal const byte COT_INFORMA = 179;										// ASDU de aviso de una orden de carga
        internal const byte COT_ENVFICHGEN = 180;									// Envía los archivos para la actualzación del cliente.

        internal const byte COT_PETSINCROFASORES = 230;
        #endregion

        #region FUN CONSTANTS

        internal const byte FUN_CONTROL = 100;									// Función Datos de Control
        internal const byte FUN_DISTANCIA = 128;
        internal const byte FUN_SOBREINTEN = 160;
        internal const byte FUN_TRAFO = 176;
        internal const byte FUN_LINEA = 192;
        internal const byte FUN_GENERICA = 254;										// Función genérica
        internal const byte FUN_GLOBAL = 255;
        #endregion

        #region INF CONSTANTS
        internal const byte INF_NULL = 0;
        internal const byte INF_CONF = 1;
        internal const byte INF_RESETFCB = 2;
        internal const byte INF_RESETCU = 3;
        internal const byte INF_START = 4;
        internal const byte INF_IDENTIFICA = 5;         // Identificación del equipo
        internal const byte INF_LOGENTRADAS = 7;		// Recepción contenido Log de las entradas
        internal const byte INF_LOGSALIDAS = 9;			// Recepción contenido Log de las salidas
        internal const byte INF_INFOOSCI = 10;			// Recepción de información de osci
        internal const byte INF_LOGLEDS = 11;			// Recepción contenido Log de los Leds
        internal const byte INF_PETFICHCONFIG = 12;

        internal const byte INF_PETINFIDIOMA = 16;		// Petición información de idioma del relé
        internal const byte INF_PETINFSW = 17;			// Petición de ids de software del relé
        internal const byte INF_BLOQUEO = 20;           // Bloqueo del Bus

        internal const byte INF_MODOTEST = 21;          // Modo Test
        internal const byte INF_OSCDATDBN = 100;		// Datos o Parámetros digitales por canal
        internal const byte INF_PETESTADIS = 210;

        /// <summary>
        /// INF values are only unique within one function and message type; 190 appears as both
        /// INF_HISTINTENSIDAD and INF_BORRAROSC, and 0 is shared by INF_NULL, INF_DESCRIPOSC,
        /// INF_PETRT and INF_OSCCFG.
        /// </summary>
        internal const byte INF_HISTSUCESOS = 170;		// Almacenamiento histórico de sucesos
        internal const byte INF_HISTFALTAS = 180;		// Almacenamiento histórico de faltas
        internal const byte INF_HISTINTENSIDAD = 190;   // Almacenamiento histórico de intensidad

        internal const byte INF_BORRAROSC = 190;
        internal const byte INF_IMPRIMIROSC = 191;

        internal const byte INF_CAMBIOAJUSTES = 165;
        internal const byte INF_ACTIVARIDIOMA = 167;

        internal const byte INF_PETMEDCAM = 200;		// Petición de medidas continuas
        internal const byte INF_PETCONTA = 201;			// Petición de Contadores
        internal const byte INF_CAPTURACONT = 202;

        internal const byte INF_PETESTADO = 220;
        internal const byte INF_DESCRIPOSC = 0;
        internal const byte INF_PETRT = 0;
        internal const byte INF_OSCDAT = 1;
        internal const byte INF_OSCCFG = 0;
        internal const byte INF_ACTUCONFI = 166;
        internal const byte INF_ACTUCONFICID = 168;
        #endregion

        #region COTSs CONSTANTS
        internal const byte COTS_ESPONTANEA = 1;
        internal const byte COTS_CICLICA = 2;
        internal const byte COTS_RESETFCB = 3;
        internal const byte COTS_RESETCU = 4;
        internal const byte COTS_START = 5;
        internal const byte COTS_POWERON = 6;
        internal const byte COTS_TEST = 7;
        internal const byte COTS_SINC = 8;
        internal const byte COTS_INTGEN = 9;
        internal const byte COTS_ENDINTGEN = 10;
        internal const byte COTS_OPELOCAL = 11;
        internal const byte COTS_RETINFOK = 20;
        internal const byte COTS_RETINFBAD = 21;		// Confirmación Negativa (Datos recibidos incorrectamente)
        internal const byte COTS_TXPERTU = 31;

        internal const byte COTS_TXAJUSTES = 65;		// Transmisión de ajustes
        internal const byte COTS_RECONOAJS = 66;
        internal const byte COTS_PETAJUSTES = 67;		// Petición de los ajustes
        internal const byte COTS_CAMBIOTBL = 68;		// Cambio de Tabla

        internal const byte COTS_PETTABLA = 69;			// Interrogación de tabla
        internal const byte COTS_PETESTADIS = 70;		// Solicitud de estados

        internal const byte COTS_PETSUCPEN = 71;		// Petición de sucesos pendientes
        internal const byte COTS_PETSUCESOS = 72;		// Petición del contenido
        /// <summary>
        /// COTS_NUMMEDPEN and COTS_NUMMEDIPEN are both 77, so either name gives the same check.
        /// </summary>
        internal const byte COTS_NUMMEDPEN = 77;		// Numero de medidas pendientes
        internal const byte COTS_NUMINFFALT = 74;		// Numero de eventos pendientes
        internal const byte COTS_TXINFFALTA = 75;		// Transmisión de eventos
        internal const byte COTS_NUMMEDIPEN = 77;		// Petición de medidas pendientes
        internal const byte COTS_TXHISTMEDI = 78;		// Transmisión medidas

        internal const byte COTS_INFOOCSI = 79;			// Descripción del contenido del registro del Sistema de Oscilografía
        internal const byte COTS_INFDAT0SC = 80;		// Recopila parámetros del registro del Sistema de Oscilografía

        internal const byte COTS_TXFICHGEN = 179;
        internal const byte COTS_RECONOPRG = 180;		//Control MI(Confirmación de la orden de carga de programa) (RECONOPRG)
        internal const byte COTS_CONFIG = 181;

        internal const byte COTS_RECCONFIG = 182;

        internal const byte COTS_TXDATCONTROL = 100;    // Ajustes de control
        internal const byte COTS_TXCONTADORES = 101;    // Valores actuales de los contadores
        /// <summary>
        /// 102 does not match any request COT, so a reply with this cause is not the answer to a
        /// specific request code.
        /// </summary>
        internal const byte COTS_OVERFLOW = 102;        // Overflow
        internal const byte COTS_TXDIGCONTROL = 103;
        internal const byte COTS_ESCSALDIGI = 110;
        internal const byte COTS_ESCSALANALOG = 111;
        internal const byte COTS_HABIDESENT = 112;
        internal const byte COTS_HABIDESENTANA = 113;

        internal const byte COTS_BADLOGIN = 116;		// Sin las credenciales necesarias / No hay conexión se envía al cliente
        internal const byte COTS_COMMANDINT = 120;
        internal const byte COTS_ORDMANDO = 121;
        internal const byte COTS_TXESTGEN = 127;

        internal const byte COTS_BADLOGINPASSWD = 216;	// Sin las credenciales necesarias / No hay conexión
        internal const byte COTS_PETRT = 220;			// Envía ajustes RT

        internal const byte COTS_TXLOGICA = 223;		// Indica si tiene activa la lógica programable
        internal const byte COTS_RXLOGICA = 224;		// Orden de borrado de la lógica en el relé
        internal const byte COTS_TXESTEXT = 225;		// Envία el estado Extendido del equipo
        internal const byte COTS_TXINFFALTAEXT = 226;		// Envio faltas extendidas

        internal const byte COTS_PETSINCROFASORES = 230;
        #endregion

        #region CIN CONSTANTS
        /// <summary>
        /// Quality codes go up in steps of 10, and any value other than CIN_OK points to a problem
        /// with the data.
        /// </summary>
        internal const byte CIN_OK = 0;
        internal const byte CIN_INTERPRETA = 10;							// No interpretado
        internal const byte CIN_DISPONIBLE = 20;							// Dato no disponible
        internal const byte CIN_SITUACION = 30;								// Dato inválido
        internal const byte CIN_LOGICA = 40;								// Situación No lógica. Ej: VEL = 0, APARATO ABIERTO
        internal const byte CIN_ERROR = 100;
        #endregion


        #endregion

        #region DAT CONSTANTS

        #region DCO CONSTANTS
        internal const byte DCO_OFF = 0x01;
        internal const byte DCO_ON = 0x02;
        #endregion

        #region CONFIRMATION CONSTANTS

        /// <summary>
        /// The same codes appear again in commsRespondCodesDicc, confirmationIdDicco and
        /// responseIdDicco; if a value changes here, those tables must change too.
        /// </summary>
        internal const byte CONF_ACK = 0x00;
        internal const byte CONF_NACK = 0x01;
        internal const byte RESP_USER = 0x08;
        internal const byte RESP_NACK = 0x09;
        internal const byte RESP_ACCESS = 0x0B;
        #endregion

        #region UI CONSTANTS

        /// <summary>
        /// 0x80 is the top bit of a byte, so it can be tested with a bitwise AND against a byte
        /// that also carries other information in its lower bits.
        /// </summary>
        internal const byte END_MULMSJ = 0x80;
        internal const byte TOO_OUTOFRANGE = 204;
        internal const byte TOO_UNKNOWNFORMAT = 205;
        internal const byte TOO_ACCEPTED = 208;
        internal const byte TOO_ACCESSDENIED = 207;
        #endregion

        #region ID_CONFIGURACIÓN CONSTANTS

        internal const byte ID_CMP_FILE = 11;
        internal const byte ID_CFP_FILE = 12;
        internal const byte ID_CID_FILE = 20;
        #endregion
        #endregion

        #region STRUCTURES ASSOCIATED CONSTANTS
        /// <summary>
        /// Keys are the constant names as text, so a lookup with a misspelled name throws
        /// KeyNotFoundException instead of failing to compile.
        /// </summary>
        public static Dictionary<string, byte> controlCharTypesDicco = new Dictionary<string, byte>()
        { 
            {"SC68H", 0x68},
            {"SC10H", 0x10},
            {"SC16H", 0x16},
            {"SCE5H", 0xE5}
        };
        /// <summary>
        /// The same control field bit has a different meaning depending on which side sends it:
        /// 0x10 is FCV or DFC and 0x20 is FCB or ACD, so the name, not the mask, says which one is
        /// meant.
        /// </summary>
        public static Dictionary<string, byte> bitTypesDicco = new Dictionary<string, byte>()
        {
            {"FCV", 0x10},
            {"FCB", 0x20},
            {"PRM", 0x40},
            {"RES", 0x80},
            {"DFC", 0x10},
            {"ACD", 0x20}
        };
        /// <summary>
        /// Each position is the exponent of the matching mask in bitTypesDicco; for example FCB at
        /// 5 gives 1 &lt;&lt; 5 = 0x20. Keep the two tables in step.
        /// </summary>
        public static Dictionary<string, byte> controlBitPosDicco = new Dictionary<string, byte>()
        {
            {"FCV", 4},
            {"FCB", 5},
            {"PRM", 6},
            {"RES", 7},
            {"DFC", 4},
            {"ACD", 5}
        };
        /// <summary>
        /// Function codes go in the low bits of the control byte, below the FCV/DFC bit at 0x10, so
        /// they must stay below 16.
        /// </summary>
        public static Dictionary<string, byte> functionTypesDicco = new Dictionary<string, byte>()
        {
            {"RESET_LINK", 0},
            {"SEND_DATA", 3},
            {"SEND_NOREPLY", 4},
            {"REQUEST_DATA", 6},
            {"RESET_FCB", 7},
            {"REQUEST_LINK", 9},
            {"REQUEST_CLASS1", 10},
            {"REQUEST_CLASS2", 11}
        };
        /// <summary>
        /// The key "RESP_ACCESSS" has three S's, while the constant is named RESP_ACCESS; a lookup
        /// must use the key exactly as it is spelled here.
        /// </summary>
        public static Dictionary<string, byte> commsRespondCodesDicc = new Dictionary<string, byte>()
        {
            {"CONF_ACK", 0x00},
            {"CONF_NACK", 0x01},
            {"RESP_USER", 0x08},
            {"RESP_NACK", 0x09},
            {"RESP_ACCESSS", 0x0B}
        };
        /// <summary>
        /// T_FT1_2fe and T_FT_E5 share the value 0x03, so a reverse lookup from value to name
        /// cannot tell them apart.
        /// </summary>
        public static Dictionary<string, ushort> frameFormatDicco = new Dictionary<string, ushort>()
        {
            {"T_FT1_2v", 0x01},
            {"T_FT1_2f", 0x02},
            {"T_FT1_2fe", 0x03},
            {"T_FT_E5", 0x03}
        };
        public static Dictionary<string, byte> confirmationIdDicco = new Dictionary<string, byte>()
        {
            {"ACK", 0x00},
            {"NACK", 0x01}
        };
        public static Dictionary<string, byte> responseIdDicco = new Dictionary<string, byte>()
        {
            {"USER", 0x08},
            {"NACK", 0x09},
            {"ACCESS", 0x0B}
        };
        #endregion

        #region CHECK FUNCTIONS ASSOCIATED CONSTANTS
        /// <summary>
        /// Expected header values for each outgoing ASDU type. DataToCheckMask appears to choose
        /// which of Vsq, Cot, Fun and Inf are compared: 0x0F checks all four and 0x0B leaves out
        /// one. A type with no entry here, such as E_ASDU2 or E_ASDU4, makes an indexer lookup
        /// throw KeyNotFoundException.
        /// </summary>
        public static Dictionary<byte, EASDU_Info> EASDU_VsqFunCotInf_Dicco = new Dictionary<byte, EASDU_Info>()
        {
            {E_ASDU1,   new EASDU_Info(){ DataToCheckMask = 5,     Vsq =VSQ_GENERICO,          Cot = 0,            Fun = FUN_GLOBAL,           Inf = 0x00 } },
            {E_ASDU3,   new EASDU_Info(){ DataToCheckMask = 0x0F,  Vsq = 0x01,                 Cot = COTS_CICLICA, Fun = FUN_GLOBAL,           Inf = 0x90 } },
            {E_ASDU5,   new EASDU_Info(){ DataToCheckMask = 0x01,  Vsq = VSQ_GENERICO,          Cot = 0,            Fun = FUN_GENERICA,         Inf = 0x00 } },
            {E_ASDU6,   new EASDU_Info(){ DataToCheckMask = 0x0D,  Vsq = VSQ_GENERICO,          Cot = COT_SINC,     Fun = FUN_GLOBAL,           Inf = 0x00 } },
            {E_ASDU8,   new EASDU_Info(){ DataToCheckMask = 0x0F,  Vsq = VSQ_GENERICO,          Cot = COTS_ENDINTGEN, Fun = FUN_GLOBAL,         Inf = 0x00 } },
            {E_ASDU9,   new EASDU_Info(){ DataToCheckMask = 0x0F,  Vsq = 0x09,                 Cot = COTS_CICLICA, Fun = FUN_GLOBAL,           Inf = 0x94 } },
            {E_ASDU23,  new EASDU_Info(){ DataToCheckMask = 0x0A,  Vsq = 0x00,                 Cot = COT_TXPERTU,  Fun = FUN_GENERICA,         Inf = 0x00 } },
            {E_ASDU26,  new EASDU_Info(){ DataToCheckMask = 0x0B,  Vsq = VSQ_GENERICO,          Cot = COT_TXPERTU,  Fun = FUN_GENERICA,         Inf = 0x00 } },
            {E_ASDU27,  new EASDU_Info(){ DataToCheckMask = 0x0B,  Vsq = VSQ_GENERICO,          Cot = COT_TXPERTU,  Fun = FUN_GENERICA,         Inf = 0x00 } },
            {E_ASDU28,  new EASDU_Info(){ DataToCheckMask = 0x0B,  Vsq = VSQ_GENERICO,          Cot = COT_TXPERTU,  Fun = FUN_GENERICA,         Inf = 0x00 } },
            {E_ASDU29,  new EASDU_Info(){ DataToCheckMask = 0x0B,  Vsq = VSQ_GENERICO,          Cot = COT_TXPERTU,  Fun = FUN_GENERICA,         Inf = 0x00 } },
            {E_ASDU30,  new EASDU_Info(){ DataToCheckMask = 0x0B,  Vsq = VSQ_GENERICO,          Cot = COT_TXPERTU,  Fun = FUN_GENERICA,         Inf = 0x00 } },
            {E_ASDU31,  new EASDU_Info(){ DataToCheckMask = 0x0B,  Vsq = VSQ_GENERICO,          Cot = COT_TXPERTU,  Fun = FUN_GENERICA,         Inf = 0x00 } },

            {E_ASDU65,  new EASDU_Info(){ DataToCheckMask = 0x0B,  Vsq = VSQ_GENERICO,          Cot = COT_TXAJUSTES,    Fun = FUN_GENERICA,     Inf = 0x00 } },
            {E_ASDU66,  new EASDU_Info(){ DataToCheckMask = 0x0B,  Vsq = VSQ_GENERICO,          Cot = COTS_RECONOAJS,Fun = FUN_GENERICA,        Inf = 0x00 } },
            {E_ASDU68,  new EASDU_Info(){ DataToCheckMask = 0x0B,  Vsq = VSQ_GENERICO,          Cot = COT_CAMBIOTBL,Fun = FUN_GENERICA,         Inf = 0x00 } },
            {E_ASDU69,  new EASDU_Info(){ DataToCheckMask = 0x03,  Vsq = VSQ_GENERICO,          Cot = COT_PETTABLA, Fun = FUN_GENERICA,         Inf = 0x00 } },
            {E_ASDU70,  new EASDU_Info(){ DataToCheckMask = 0x03,  Vsq = VSQ_GENERICO,          Cot = COT_PETESTADIS,Fun = FUN_GENERICA,        Inf = 0xD2 } },
            {E_ASDU71,  new EASDU_Info(){ DataToCheckMask = 0x0B,  Vsq = VSQ_GENERICO,          Cot = COT_PETSUCPEN,Fun = FUN_GENERICA,         Inf = 0x00 } },
            {E_ASDU72,  new EASDU_Info(){ DataToCheckMask = 0x02,  Vsq = 0x00,                 Cot = COT_PETSUCESOS,Fun = FUN_GENERICA,        Inf = 0x00 } },
            {E_ASDU74,  new EASDU_Info(){ DataToCheckMask = 0x0B,  Vsq = VSQ_GENERICO,          Cot = COT_PETFALTAPEN,Fun = FUN_GENERICA,       Inf = 0x00 } },
            {E_ASDU75,  new EASDU_Info(){ DataToCheckMask = 0x0A,  Vsq = 0x00,                 Cot = COT_PETINFFALTA,Fun = FUN_GENERICA,       Inf = INF_HISTFALTAS } },
            {E_ASDU77,  new EASDU_Info(){ DataToCheckMask = 0x03,  Vsq = VSQ_GENERICO,          Cot = COT_PETMEDIPEN,Fun = FUN_GENERICA,        Inf = 0x00 } },
            {E_ASDU78,  new EASDU_Info(){ DataToCheckMask = 0x02,  Vsq = VSQ_GENERICO,          Cot = COT_PETHISTMEDI,Fun = FUN_GENERICA,        Inf = 0x00 } },
            {E_ASDU79,  new EASDU_Info(){ DataToCheckMask = 0x0B,  Vsq = VSQ_GENERICO,          Cot = COT_DESCRIPOSC, Fun = FUN_GENERICA,       Inf = INF_INFOOSCI } },
            {E_ASDU80,  new EASDU_Info(){ DataToCheckMask = 0x02,  Vsq = VSQ_GENERICO,          Cot = COT_RECOSC,   Fun = FUN_GENERICA,         Inf = 0x00 } },
            {E_ASDU100, new EASDU_Info(){ DataToCheckMask = 0x0D,  Vsq = VSQ_GENERICO,          Cot = 0,            Fun = 100,                  Inf = 0x00 } },
            {E_ASDU101, new EASDU_Info(){ DataToCheckMask = 0x0F,  Vsq = VSQ_GENERICO,          Cot = COT_PETCONTADORES,Fun = 100,              Inf = 0x00 } },
            {E_ASDU103, new EASDU_Info(){ DataToCheckMask = 0x0F,  Vsq = VSQ_GENERICO,          Cot = COT_PETESTCONTROL,Fun = 100,              Inf = 0x00 } },
            {E_ASDU110, new EASDU_Info(){ DataToCheckMask = 0x0E,  Vsq = 0x00,                 Cot = COT_ESCSALDIGI,Fun = 100,                 Inf = 0x00 } },
            {E_ASDU111, new EASDU_Info(){ DataToCheckMask = 0x0E,  Vsq = 0x00,                 Cot = COT_ESCSALANALOG,Fun = 100,               Inf = 0x00 } },
            {E_ASDU112, new EASDU_Info(){ DataToCheckMask = 0x0E,  Vsq = 0x00,                 Cot = COT_HABDESENT,Fun = 100,                  Inf = 0x00 } },
            {E_ASDU113, new EASDU_Info(){ DataToCheckMask = 0x0E,  Vsq = 0x00,                 Cot = COT_HABDESENTANA,Fun = 100,               Inf = 0x00 } },
            {E_ASDU116, new EASDU_Info(){ DataToCheckMask = 0x0F,  Vsq = VSQ_GENERICO,          Cot = COT_LOGIN,    Fun = FUN_GLOBAL,           Inf = 0x00 } },
            {E_ASDU120, new EASDU_Info(){ DataToCheckMask = 0x03,  Vsq = VSQ_GENERICO,          Cot = COT_COMMANDINT,Fun = 0x00,                Inf = 0x00 } },
            {E_ASDU121, new EASDU_Info(){ DataToCheckMask = 0x02,  Vsq = 0x00,                 Cot = COT_ORDMANDO, Fun = 0x00,                 Inf = 0x00 } },
            {E_ASDU127, new EASDU_Info(){ DataToCheckMask = 0x0B,  Vsq = VSQ_GENERICO,          Cot = COT_PETESTGEN,Fun = FUN_GENERICA,         Inf = INF_PETESTADO  } },
            {E_ASDU151, new EASDU_Info(){ DataToCheckMask = 0x07,  Vsq = VSQ_GENERICO,          Cot = COT_RECORDENBORRAR,Fun = FUN_GENERICA,    Inf = 0x00 } },
            {E_ASDU153, new EASDU_Info(){ DataToCheckMask = 0x07,  Vsq = VSQ_GENERICO,          Cot = COT_RECORDENIMPRIMIR,Fun = FUN_GENERICA,  Inf = 0x00 } },
            {E_ASDU155, new EASDU_Info(){ DataToCheckMask = 0x03,  Vsq = VSQ_GENERICO,          Cot = COT_TXSENLOG, Fun = FUN_GENERICA,         Inf = 0x00 } },
            {E_ASDU156, new EASDU_Info(){ DataToCheckMask = 0x03,  Vsq = VSQ_GENERICO,          Cot = COT_CONFSENLOG,Fun = FUN_GENERICA,        Inf = 0x00 } },
            {E_ASDU179, new EASDU_Info(){ DataToCheckMask = 0x07,  Vsq = VSQ_GENERICO,          Cot = COT_PETFICHGEN,Fun = FUN_GLOBAL,          Inf = 0x00 } },
            {E_ASDU180, new EASDU_Info(){ DataToCheckMask = 0x07,  Vsq = VSQ_GENERICO,          Cot = COT_ENVFICHGEN,Fun = FUN_GLOBAL,          Inf = 0x00 } },

            {E_ASDU181, new EASDU_Info(){ DataToCheckMask = 0x03,  Vsq = VSQ_GENERICO,          Cot = COT_TXCONFIG, Fun = FUN_GENERICA,         Inf = INF_CONF } },
            {E_ASDU182, new EASDU_Info(){ DataToCheckMask = 0x03,  Vsq = VSQ_GENERICO,          Cot = COTS_RECCONFIG,Fun = FUN_GENERICA,        Inf = 0x00 } },
            {E_ASDU216, new EASDU_Info(){ DataToCheckMask = 0x0F,  Vsq = VSQ_GENERICO,          Cot = COT_LOGINPASSWD,Fun = FUN_GLOBAL,         Inf = 0x00 } },
            {E_ASDU220, new EASDU_Info(){ DataToCheckMask = 0x0B,  Vsq = VSQ_GENERICO,          Cot = COT_PETRT,    Fun = FUN_GENERICA,         Inf = 0x00 } },
            {E_ASDU223, new EASDU_Info(){ DataToCheckMask = 0x07,  Vsq = VSQ_GENERICO,          Cot = COT_PETLOGICA,Fun = FUN_GENERICA,         Inf = 0x00 } },
            {E_ASDU224, new EASDU_Info(){ DataToCheckMask = 0x07,  Vsq = VSQ_GENERICO,          Cot = COT_TXLOGICA, Fun = FUN_GENERICA,         Inf = 0x00 } },
            {E_ASDU225, new EASDU_Info(){ DataToCheckMask = 0x0B,  Vsq = VSQ_GENERICO,          Cot = COT_PETESTEXT,Fun = FUN_GENERICA,         Inf = INF_PETESTADO } },

            {E_ASDU226, new EASDU_Info(){ DataToCheckMask = 0x02,  Vsq = VSQ_GENERICO,          Cot = COT_PETINFFALTAEXT,Fun = FUN_GENERICA,    Inf = 0x00 } },
            {E_ASDU227, new EASDU_Info(){ DataToCheckMask = 0x02,  Vsq = VSQ_GENERICO,          Cot = COT_PETESTGEN,Fun = FUN_GENERICA,         Inf = 0x00 } },
            {E_ASDU228, new EASDU_Info(){ DataToCheckMask = 0x0B,  Vsq = VSQ_GENERICO,          Cot = COT_DESCRIPOSC, Fun = FUN_GENERICA,       Inf = INF_INFOOSCI } },
            {E_ASDU229, new EASDU_Info(){ DataToCheckMask = 0x02,  Vsq = VSQ_GENERICO,          Cot = COT_RECOSC,   Fun = FUN_GENERICA,         Inf = 0x00 } },
            {E_ASDU230, new EASDU_Info(){ DataToCheckMask = 0x07,  Vsq = VSQ_GENERICO,          Cot = COT_PETSINCROFASORES,Fun =FUN_GLOBAL,     Inf = 0x00 } },
            {E_ASDU231, new EASDU_Info(){ DataToCheckMask = 0x0E,  Vsq = 0x00,                 Cot = COT_ESCSALANALOG, Fun = 100,              Inf = 0x00 } },
            {E_ASDU232, new EASDU_Info(){ DataToCheckMask = 0x0E,  Vsq = 0x00,                 Cot = COT_ESCSALDIGI, Fun = 100,                Inf = 0x00 } }
        };

        /// <summary>
        /// One row of the check table; properties that the mask leaves out keep whatever value was
        /// set and are not checked.
        /// </summary>
        public class EASDU_Info
        {
            public byte DataToCheckMask { get; set; }
            public byte Vsq { get; set; }
            public byte Cot { get; set; }
            public byte Fun { get; set; }
            public byte Inf { get; set; }

            public EASDU_Info()
            {

            }

            /// <summary>
            /// The argument order is mask, vsq, cot, fun, inf, the same order as the properties;
            /// the table itself uses object initialisers.
            /// </summary>
            public EASDU_Info(byte mask, byte vsq, byte cot, byte fun, byte inf)
            {
                DataToCheckMask = mask;
                Vsq = vsq;
                Cot = cot;
                Fun = fun;
                Inf = inf;
            }
        }
        #endregion
    }

    // Si se modifica esta estructura posiblemente haya que modificar las constantes de armado y envnío
    // de la trama. Por ejemplo, si se añaden/sustraen campos habría que modificar el código de seleccion
    // de los mismos para armar la trama o para averiguar el tipo de la trama recibida
    struct FT1_2f
    {
        public byte Start1;
        public byte Cntrl;
        public byte Address;
        public byte Lrc;
        public byte End;
    }
}
