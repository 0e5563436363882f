/*
 * Decodes diagnostic telegram data into per-node and error-protocol bit records, and combines
 * their state. An EscData owns 32 EscNodeData records and one EscErrorProt record, each with a
 * 6-byte buffer. SetValues on a record copies words from a caller's uint array into that buffer,
 * marks the record dirty when a byte changed and recomputes its error flag. The BitDescriptor
 * objects built in each record's constructor keep a reference to that same buffer, so they read
 * fresh bits on every access through index/mask pairs unpacked from SignalTypes or ErrorTypes
 * values. UpdateLanguage replaces every descriptor's display strings through a caller-supplied
 * translation delegate.
 */
using System;
using System.Collections;

namespace BelneVel.EscDiagnosis {
	/// <summary>
	/// Beinhaltet alle vom RC-Monitor empfangenen Daten.
	/// </summary>
    [Serializable]
    public class EscData
    {
        public ushort BytesRead;
        /// <summary>
        /// Number of NodeList entries that HasError and IsDirty look at. Those loops index NodeList
        /// directly, so it must lie between 0 and NUM_OF_DIAGNODES (32) or they throw
        /// IndexOutOfRangeException. Nodes at or past this count are ignored by both.
        /// </summary>
        public int NodeCount;
        public EscDataType Type;
        public EscStatus Status;
        public EscError Error;
        /// <summary>
        /// Fixed at 32 slots, all filled by the constructor, so entries are non-null unless a
        /// caller replaces them; UpdateLanguage still checks each one for null.
        /// </summary>
        public EscNodeData[] NodeList = new EscNodeData[NUM_OF_DIAGNODES];
        public EscErrorProt ErrProt;
        /// <summary>
        /// Starts empty, so initSignatureStrings can run before any signature is assigned and then
        /// yields an empty array.
        /// </summary>
        public string Signatur = String.Empty;
        /// <summary>
        /// Called with each resource key from a descriptor's LanguageEntry, and its return value
        /// becomes the displayed text. While null, UpdateLanguage does nothing and descriptors keep
        /// showing the raw keys.
        /// </summary>
        public EscDiagUi.GetTranslation TranslationFunction;
        /// <summary>
        /// Null until initSignatureStrings runs; afterwards it holds one single-character string
        /// per character of Signatur, e.g. "AB" gives { "A", "B" }.
        /// </summary>
        public string[] signatureStrings;

        /// <summary>
        /// Sizes NodeList and matches the 0 to 31 range that SetValues produces for ErrorNode by
        /// masking byte 0 with 0x1f.
        /// </summary>
        public const int NUM_OF_DIAGNODES = 32;
        /// <summary>
        /// Byte count of the ErrProt buffer. ErrorTypes values address byte indexes up to 5, so
        /// this must stay at least 6.
        /// </summary>
        public const int NUM_OF_ERRORBYTES = 6;
        /// <summary>
        /// Byte count of each node buffer. The EscBitData idx constants run from 0 to 5 and
        /// SignalTypes indexes reach 4, so this must stay at least 6.
        /// </summary>
        public const int NUM_OF_DIAGBYTES = 6;
        public const int NUM_OF_INFO_BYTES = 6;

        public const int MAX_TEL_SIZE = 395;

        /// <summary>
        /// Creates every node and the error record up front, so each BitDescriptor is bound to its
        /// record's buffer once here, and later reads see whatever SetValues writes into that
        /// buffer.
        /// </summary>
        public EscData()
        {
            for (int i = 0; i < NUM_OF_DIAGNODES; i++)
            {
                NodeList[i] = new EscNodeData(this, NUM_OF_DIAGBYTES);
            }
            ErrProt = new EscErrorProt(this, NUM_OF_ERRORBYTES);
        }

        /// <summary>
        /// True when the error record or any of the first NodeCount nodes reports an error. Each
        /// part is the flag computed by its last SetValues call, so the result only reflects data
        /// that has already been fed in.
        /// </summary>
        public bool HasError
        {
            get
            {
                bool error = ErrProt.HasError;
                for (int i = 0; i < this.NodeCount; i++ )
                {
                    error |= NodeList[i].HasError;
                }
                return error;
            }
        }

        /// <summary>
        /// Reading ORs the dirty flags of the error record and the first NodeCount nodes. Writing
        /// pushes the same value into each of them. Because SetValues only ever sets flags to true,
        /// assigning false here is how they get cleared; nodes past NodeCount keep their own flags.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                bool dirty = ErrProt.IsDirty;
                for (int i = 0; i < NodeCount; i++)
                {
                    dirty |= NodeList[i].IsDirty;
                }
                return dirty;
            }
            set
            {
                ErrProt.IsDirty = value;
                for (int i = 0; i < NodeCount; i++)
                {
                    NodeList[i].IsDirty = value;
                }
            }
        }

		/// <summary>
		/// Im RC-Monitor gibt es keine Sprachenverwaltung. Deswegen 
        /// durchlaufen wir alle vorhandenen Strings und fragen jedesmal
        /// die in diesem Projekt üblichen Ressourcen ab.
		/// </summary>
        public void UpdateLanguage()
        {
            // Without a delegate nothing is translated, and the display strings keep their current
            // values.
            if (TranslationFunction == null)
            {
                return;
            }
            // Runs over all 32 slots rather than NodeCount, so nodes not currently counted are
            // translated too and already show the right texts if NodeCount later grows.
            for (int i = 0; i < NUM_OF_DIAGNODES; i++)
            {
                EscNodeData node = NodeList[i];
                if (node != null)
                {
                    // Each display string is re-derived from the unchanged keys in LanguageObject,
                    // so repeated calls never translate already translated text. DisplayParameter
                    // is not set by the BitDescriptor constructors, so it stays null until this
                    // runs with a delegate.
                    foreach (BitDescriptor bit in node.Values)
                    {
                        bit.DisplayName = TranslationFunction(bit.LanguageObject.MsgName);
                        bit.DisplayTrue = TranslationFunction(bit.LanguageObject.MsgTrue);
                        bit.DisplayFalse = TranslationFunction(bit.LanguageObject.MsgFalse);
                        bit.DisplayHelp = TranslationFunction(bit.LanguageObject.MsgHelp);
                        bit.DisplayParameter = TranslationFunction(bit.LanguageObject.MsgParameter);
                    }
                }
            }
            // The error record's descriptors get the same five translations as the node
            // descriptors.
            foreach (BitDescriptor bit in ErrProt.Values)
            {
                bit.DisplayName = TranslationFunction(bit.LanguageObject.MsgName);
                bit.DisplayTrue = TranslationFunction(bit.LanguageObject.MsgTrue);
                bit.DisplayFalse = TranslationFunction(bit.LanguageObject.MsgFalse);
                bit.DisplayHelp = TranslationFunction(bit.LanguageObject.MsgHelp);
                bit.DisplayParameter = TranslationFunction(bit.LanguageObject.MsgParameter);
            }

        }

        /// <summary>
        /// Signaturstring in Array erfassen für aktuelle Sprache
        /// </summary>
        public void initSignatureStrings()
        {
            // The array length equals the string length, so an empty Signatur yields an empty
            // array; each call replaces the previous array.
            signatureStrings = new string[Signatur.Length];

            int i = 0;
            foreach (char c in Signatur)
            {
                signatureStrings[i] = c.ToString();
                i++;
            }
        }

        /// <summary>
        /// Immutable bundle of resource keys for one signal: name, parameter, true text, false text
        /// and help text, plus the enum value it was built for. BitDescriptor copies these keys as
        /// its initial display strings, and UpdateLanguage translates them.
        /// </summary>
        public class LanguageEntry
        {
            private object msgObject;
            private string msgName;
            private string msgParameter;
            private string msgTrue;
            private string msgFalse;
            private string msgHelp;

            public object MsgObject
            {
                get
                {
                    return msgObject;
                }
            }

            public string MsgName
            {
                get
                {
                    return msgName;
                }
            }

            public string MsgParameter
            {
                get
                {
                    return msgParameter;
                }
            }

            public string MsgTrue
            {
                get
                {
                    return msgTrue;
                }
            }

            public string MsgFalse
            {
                get
                {
                    return msgFalse;
                }
            }

            public string MsgHelp
            {
                get
                {
                    return msgHelp;
                }
            }

            public LanguageEntry(object sigType, string mName, string mParameter, string mTrue, string mFalse, string mHelp)
            {
                msgObject = sigType;
                msgName = mName;
                msgParameter = mParameter;
                msgTrue = mTrue;
                msgFalse = mFalse;
                msgHelp = mHelp;
            }
        }

        /// <summary>
        /// One flag bit per data kind, so several kinds can be combined in Type; e.g. DIAG plus
        /// INFO is 0x11.
        /// </summary>
        [Flags]
        public enum EscDataType : byte
        {
            ESC_DATA_DIAG = 1 << 0,
            ESC_DATA_ERRPROT = 1 << 1,		// noch nicht aktiv bei RC
            ESC_DATA_RESP = 1 << 2,			// noch nicht aktiv bei RC
            ESC_DATA_PICERR = 1 << 3,		// noch nicht aktiv bei RC
            ESC_DATA_INFO = 1 << 4,			// noch nicht aktiv bei RC
        }

        /// <summary>
        /// Only ESC_DATA_READ is numbered explicitly and the members after it count on, so
        /// ESC_NO_DATA_READ is 2 and ESC_ERR_INIT is 6; ESC_INIT_OK is the only zero value.
        /// </summary>
        public enum ReturnValues : ushort
        {
            ESC_INIT_OK = 0,
            ESC_DATA_READ = 1,
            ESC_NO_DATA_READ,
            ESC_CMND_OK,
            ESC_ERR_NOINIT,
            ESC_ERR_COMMAND,
            ESC_ERR_INIT
        }

        /// <summary>
        /// Combinable flag bits, with PIC_ERR_NONE as the value that has no bit set; e.g. the RAM
        /// and COM bits together give 0x09.
        /// </summary>
        [Flags]
        public enum EscError : byte
        {
            PIC_ERR_NONE = 0,			// no error
            PIC_ERR_RAM_BIT = 1 << 0,	// PIC arbeitet nicht mehr korrekt
            PIC_ERR_TO_BIT = 1 << 1,	// PIC-Timeout
            PIC_ERR_SW_BIT = 1 << 2,	// falsche Software im Safety-Block
            PIC_ERR_COM_BIT = 1 << 3	// Software-Watchdog im Safety-Block
        }

        /// <summary>
        /// Combinable flag bits; there is no zero member, so a status with no bit set has no member
        /// name.
        /// </summary>
        [Flags]
        public enum EscStatus : byte
        {
            ESC_HOST_ERROR_SYNC = 1 << 0,	// no synced message
            ESC_HOST_ERROR_HEADER = 1 << 1,	// header not detected
            ESC_HOST_ERROR_PIC_TO = 1 << 2,	// no pic data
            ESC_HOST_ERROR_LOOP = 1 << 3,	// "data processing" ist nicht schnell genug
            ESC_HOST_ERROR_POWER = 1 << 4	// no power
        }

		/// <summary>
		/// Enthält die Bedeutung der einzelnen Signale im Datenstrom, die ReadSEscData
		/// im übergebenen Buffer ablegt.
		/// </summary>
        public enum SignalIndices
		{
            /// <summary>
            /// Each value is a count shifted to bit 16, ORed with low bits. Many members share a
            /// number, e.g. AA, AAUTO and AE are all 0x10000 and AF is 0x10002, so a numeric value
            /// cannot be mapped back to a single member.
            /// </summary>
            AA = (1 << 16) | (0 << 0),
            AAUTO = (1 << 16) | (0 << 0),
            AE = (1 << 16) | (0 << 0),
            AF = (1 << 16) | (1 << 1),
            ANA = (1 << 16) | (0 << 0),
            ATEST = (1 << 16) | (0 << 0),
            AUTO = (1 << 16) | (0 << 0),
            BS = (1 << 16) | (1 << 1),
            E2 = (1 << 16) | (0 << 0),
            ENA = (0 << 16) | (1 << 1),
            LNA = (1 << 16) | (0 << 0),
            NA = (0 << 16) | (1 << 1),
            QE = (2 << 16) | (1 << 0),
            RAE2 = (0 << 16) | (1 << 0),
            RES1 = (1 << 16) | (0 << 0),
            TEST = (1 << 16) | (0 << 0),
            ZS1 = (1 << 16) | (0 << 0),
            ZS2 = (0 << 16) | (1 << 1),
            CH2_NA = (1 << 16),
            CH2_ENA = (1 << 16),
            CH2_BS = (1 << 16),
            CH2_E2 = (1 << 16),
            CH2_ZS = (1 << 16),
            CH2_QE = (1 << 16)
		}

        /// <summary>
        /// Lage der Signale im Datenstrom: Index und Maske für Kanal A, Index und Maske für Kanal B
        /// </summary>
        public enum SignalTypes
        {
            /// <summary>
            /// Each value packs four bytes, which the BitDescriptor constructor reads from high to
            /// low: channel A byte index, channel A mask, channel B byte index, channel B mask. BS
            /// = 0x01040304 decodes to byte 1 mask 0x04 for A and byte 3 mask 0x04 for B. The CH2_
            /// members point both channels at byte 4.
            /// </summary>
            AA = 0x03400340,
            AAUTO = 0x02080208,
            AE = 0x02010201,
            AF = 0x01400140,
            ANA = 0x02020202,
            ATEST = 0x02100210,
            AUTO = 0x01080108,
            BS = 0x01040304,
            E2 = 0x02800480,
            ENA = 0x01020302,
            LNA = 0x02040204,
            NA = 0x01010301,
            QE = 0x01200320,
            RAE2 = 0x02400440,
            RES1 = 0x02200220,
            TEST = 0x03080308,
            ZS1 = 0x01100310,
            ZS2 = 0x01800380,
            CH2_NA = 0x04010401,
            CH2_ENA = 0x04020402,
            CH2_BS = 0x04040404,
            CH2_E2 = 0x04080408,
            CH2_ZS = 0x04100410,
            CH2_QE = 0x04200420
        }
		
		/// <summary>
		/// Enthält die Bits aus dem Datenstrom, die die Fehlerspeicherung enthalten
		/// </summary>
        public enum ErrorTypes : short
        {
            /// <summary>
            /// The high byte is the byte index in the error record's buffer and the low byte is the
            /// bit mask, used for both channels. CRC_ERR = 0x0102 means byte 1, mask 0x02; Quer_ERR
            /// = 0x0301 means byte 3, mask 0x01. Bit 5 of bytes 1 and 4 has no member, matching the
            /// 0xdf masks in EscErrorProt.SetValues.
            /// </summary>
            ByteTo = (1 << 8) | (1 << 0),
            CRC_ERR = (1 << 8) | (1 << 1),
            Bit8_ERR = (1 << 8) | (1 << 2),
            Usart_ERR = (1 << 8) | (1 << 3),
            BA_ERR = (1 << 8) | (1 << 4),
            ProtTO_ERR = (1 << 8) | (1 << 6),
            CCC_Error = (1 << 8) | (1 << 7),
            Init_ERR = (2 << 8) | (1 << 0),
            VAR_ERR = (2 << 8) | (1 << 1),
            HDW_ERR = (2 << 8) | (1 << 2),
            PIC = (2 << 8) | (1 << 3),
            COM_ERR = (2 << 8) | (1 << 4),
            SW_ERR = (2 << 8) | (1 << 5),
            Supervisor = (2 << 8) | (1 << 6),
            Err_Prot = (2 << 8) | (1 << 7),
            Quer_ERR = (3 << 8) | (1 << 0),
            RAM_ERR = (3 << 8) | (1 << 1),
            OUT_ERR = (3 << 8) | (1 << 2),
            RBA_OUT = (3 << 8) | (1 << 3),
            RAE2_OUT = (3 << 8) | (1 << 4),
            RLNA_OUT = (3 << 8) | (1 << 5),
            RANA_OUT = (3 << 8) | (1 << 6),
            RAE_OUT = (3 << 8) | (1 << 7),
            NA_QUER = (4 << 8) | (1 << 0),
            ENA_QUER = (4 << 8) | (1 << 1),
            BS_QUER = (4 << 8) | (1 << 2),
            QE_QUER = (4 << 8) | (1 << 3),
            ZS1_QUER = (4 << 8) | (1 << 4),
            E2_QUER = (4 << 8) | (1 << 6),
            ZS2_QUER = (4 << 8) | (1 << 7),
            AFAA_QUER = (5 << 8) | (1 << 0),
        }

        /// <summary>
        /// EscNodeData.NodeType keeps only the low four bits of byte 5, so it yields values 0x00 to
        /// 0x0f; Control and None can never come from that property.
        /// </summary>
        public enum EscNodeType : byte
        {
			FuncSmp = 0x00, // Funktionsmuster
			MFC3Tst = 0x01, // MFC3 mit Testcode
			ESCCI3 = 0x02, // Encoder Interface für R3 mit (kein Robot Control Block im Kernbereich)
			ESCCI2 = 0x03, // Encoder Interface für R2 mit (kein Robot Control Block im Kernbereich)
			Res1 = 0x04, // ehem. EscPower (freier Knotentyp)
			CI = 0x05, // Encoder Interface für SMB
			Gateway = 0x06, // B&R Gateway (ADP-Anbindung)
			Res2 = 0x07, // ehem. SKB (freier Knotentyp)
			MFC3 = 0x08, // MFC3 ohne Testcode oder neue Funktionen
			Test = 0x09, // Testumgebung
			KPS = 0x0a, // Kriechgang-Power-Supply
			AUX = 0x0b, // Auxillary-Box
			KR3 = 0x0c, // KR3-Kinematikplatine (ab CPB F)
			SmallRobot = 0x0d, // Small Robot (Reducer Controller in Electrification)
			ES = 0x0e, // Extended Safety
            KCP = 0x0f,
            Control = 0x7E, // im EscBits nicht erlaubt => aber wird nach Einschalten von KVS an tDiagUI gesendet
            None = 0x7F
		}
		
		/// <summary>
		/// Enthält die Bits aus dem Datenstrom, die die Fehlerzustände enthalten
		/// </summary>
        public enum EscNodeStatus
        {
            /// <summary>
            /// EscBitData.NodeStatus only ever returns ESC_OK or ESC_ERROR.
            /// </summary>
            ESC_OK,
            ESC_WARNING,
            ESC_ERROR
        }

        public enum LedColors
        {
            /// <summary>
            /// The HI values are the LO colours moved up to bit 16: HIgreen is 2 &lt;&lt; 15 =
            /// 0x10000 = 1 &lt;&lt; 16 and HIred is 4 &lt;&lt; 15 = 0x20000 = 2 &lt;&lt; 16, while
            /// both grays are 0. So one LO and one HI colour can be ORed into a single int without
            /// overlapping.
            /// </summary>
            LOgray = 0,
            LOgreen = 1,
            LOred = 2,
            HIgray = 0 << 16,
            HIgreen = 2 << 15,
            HIred = 4 << 15
        }

        /// <summary>
        /// Shared base for node and error records. It owns a current and a previous byte buffer of
        /// fixed size, the descriptor lists that read from the current buffer, and the dirty and
        /// error flags that SetValues maintains.
        /// </summary>
        [Serializable]
        public class EscBitData
        {
            /// <summary>
            /// Byte positions inside a 6-byte buffer. EscErrorProt reuses the idxInPic and
            /// idxNodeType values as plain byte indexes 1 to 5.
            /// </summary>
            internal const int idxNodeID = 0;
            internal const int idxInPicA0 = 1;
            internal const int idxInPicA1 = 2;
            internal const int idxInPicB0 = 3;
            internal const int idxInPicB1 = 4;
            internal const int idxNodeType = 5;

            /// <summary>
            /// Numerically identical to byte indexes 0 to 5.
            /// </summary>
            internal const int errIdx0 = 0;
            internal const int errIdx1 = 1;
            internal const int errIdx2 = 2;
            internal const int errIdx3 = 3;
            internal const int errIdx4 = 4;
            internal const int errIdx5 = 5;

            internal EscData parent;
            /// <summary>
            /// Stays 0xff until a subclass SetValues runs; afterwards it holds byte 0 masked with
            /// 0x1f, a value from 0 to 31.
            /// </summary>
            internal byte errorNode = 0xff;
            internal uint picAVersion;
            internal uint picBVersion;
            /// <summary>
            /// Starts true, so a freshly built record counts as changed before any data arrives.
            /// </summary>
            private bool isDirty = true;
            internal bool hasError = false;
            /// <summary>
            /// Number of words SetValues copies. It stays 0 for the parameterless constructor,
            /// which then copies nothing.
            /// </summary>
            private int ArraySize = 0;

            // this holds the databytes read from RC
            internal Byte[] newBuffer;
            /// <summary>
            /// Previous contents of newBuffer, kept only to detect changes. It starts all zero, so
            /// a first read of nonzero bytes also counts as a change.
            /// </summary>
            internal Byte[] oldBuffer;
            /// <summary>
            /// Holds the descriptors added by the subclass constructors; each one keeps a reference
            /// to newBuffer.
            /// </summary>
            private BitList values = new BitList();
            private BitList errorList = new BitList();

            public bool IsDirty
            {
                get
                {
                    return isDirty;
                }
                set
                {
                    isDirty = value;
                }
            }

            /// <summary>
            /// Derived only from hasError, so no warning state is produced here.
            /// </summary>
            public EscNodeStatus NodeStatus
            {
                get
                {
                    return hasError ? EscNodeStatus.ESC_ERROR : EscNodeStatus.ESC_OK;
                }
            }

            public byte ErrorNode
            {
                get
                {
                    return errorNode;
                }
            }

            public EscData Parent
            {
                get
                {
                    return parent;
                }
            }

            /// <summary>
            /// Returns the live buffer itself, which SetValues overwrites in place.
            /// </summary>
            public byte[] DataBuffer
            {
                get
                {
                    return newBuffer;
                }
            }

            public bool HasError
            {
                get { return hasError; }
                set { hasError = value; }
            }

            public BitList ErrorList
            {
                get
                {
                    return errorList;
                }
                set
                {
                    errorList = value;
                }
            }

            public BitList Values
            {
                get
                {
                    return values;
                }
                set
                {
                    values = value;
                }
            }

            public uint PicAVersion
            {
                get
                {
                    return picAVersion;
                }
                set
                {
                    picAVersion = value;
                }
            }

            public uint PicBVersion
            {
                get
                {
                    return picBVersion;
                }
                set
                {
                    picBVersion = value;
                }
            }

            /// <summary>
            /// Both buffers get arraySize bytes. newBuffer must never be replaced afterwards,
            /// because the descriptors keep a reference to this exact array.
            /// </summary>
            public EscBitData(EscData p, int arraySize)
            {
                this.parent = p;
                ArraySize = arraySize;
                newBuffer = new Byte[arraySize];
                oldBuffer = new Byte[arraySize];
            }

            /// <summary>
            /// Leaves both buffers null and ArraySize at 0.
            /// </summary>
            public EscBitData() { }

            /// <summary>
            /// Precondition: EscBuffer must hold at least rdPos + ArraySize elements, or the copy
            /// throws IndexOutOfRangeException. A null array leaves the buffers and flags
            /// untouched.
            /// </summary>
            public virtual void SetValues(uint[] EscBuffer, int rdPos)
            {
                if (EscBuffer == null)
                {
                    return;
                }

                for (int i = 0; i < ArraySize; i++)
                {
                    // In the default unchecked context the cast keeps only the low 8 bits of each
                    // word, e.g. 0x1234 is stored as 0x34. Writing into the existing array lets
                    // the descriptors see the new bytes.
                    newBuffer[i] = ((Byte)EscBuffer[rdPos + i]);
                }
               

                // Any byte that differs from the previous read sets isDirty. The flag is never
                // cleared here, so it stays true until a caller assigns IsDirty = false.
                for (int i = 0; i < ArraySize; i++)
                {
                    if (oldBuffer[i] != newBuffer[i])
                    {
                        this.isDirty = true;
                    }

                    // Copying after the comparison makes the next call compare against this read.
                    oldBuffer[i] = newBuffer[i];
                }

            }
        }

        [Serializable]
        public class EscNodeData : EscBitData, IEscData
        {
            /// <summary>
            /// Only stored and returned through Level.
            /// </summary>
            private int level;

            /// <summary>
            /// Registers 18 signal descriptors over newBuffer. The six that read byte 4 for errors
            /// (BS, E2, ENA, NA, QE, ZS1) carry an error mask there, so they can raise
            /// Error2Channel and with it the node's error flag; the others have no error bit.
            /// </summary>
            public EscNodeData(EscData p, int arraySize)
                : base(p, arraySize)
            {
                // Diese Liste hier wird verwendet, um Knotenwerte darzustellen.
                // Werte, die über daggregierte Bits errechnet werden müssen (Bedienen, Fehler etc.)
                // sind hier nicht enthalten, da sie immer mit Namen angesprochen werden müssen.
                Values.Add(new BitDescriptor(SignalTypes.AA, new LanguageEntry(SignalTypes.AA, "ESCDiagDrivesActiv", "", "ESCDiagDrivesActivTrue", "ESCDiagDrivesActivFalse", "EscDiagHelp_AA"), newBuffer, idxNodeID, 0));
                // Passing idxNodeID with mask 0 means no error bit: Value becomes channel A OR
                // channel B, and Error2Channel is always false.
                Values.Add(new BitDescriptor(SignalTypes.AAUTO, new LanguageEntry(SignalTypes.AAUTO, "AAUTO", "", "true", "false", "EscDiagHelp_AAUTO"), newBuffer, idxNodeID, 0));
                Values.Add(new BitDescriptor(SignalTypes.AE, new LanguageEntry(SignalTypes.AE, "AE", "", "true", "false", "EscDiagHelp_AE"), newBuffer, idxNodeID, 0));
                Values.Add(new BitDescriptor(SignalTypes.AF, new LanguageEntry(SignalTypes.AF, "ESCDiagDrives", "", "ESCDiagDrivesTrue", "ESCDiagDrivesFalse", "EscDiagHelp_AF"), newBuffer, idxNodeID, 0));
                Values.Add(new BitDescriptor(SignalTypes.ANA, new LanguageEntry(SignalTypes.ANA, "ANA", "", "true", "false", "EscDiagHelp_ANA"), newBuffer, idxNodeID, 0));
                Values.Add(new BitDescriptor(SignalTypes.ATEST, new LanguageEntry(SignalTypes.ATEST, "ATEST", "", "true", "false", "EscDiagHelp_ATEST"), newBuffer, idxNodeID, 0));
                Values.Add(new BitDescriptor(SignalTypes.AUTO, new LanguageEntry(SignalTypes.AUTO, "AUTO", "", "true", "false", "EscDiagHelp_AUTO"), newBuffer, idxNodeID, 0));

                // With an error mask, BS for example reads byte 1 and byte 3 under mask 0x04, plus
                // error bit 0x04 of byte 4. Value needs all three bits set; both channels set with
                // the error bit clear makes Error2Channel true instead.
                Values.Add(new BitDescriptor(SignalTypes.BS, new LanguageEntry(SignalTypes.BS, "ESCDiagUSRProt", "", "ESCDiagUSRProtTrue", "ESCDiagUSRProtFalse", "EscDiagHelp_BS"), newBuffer, idxInPicB1, 0x04));
                Values.Add(new BitDescriptor(SignalTypes.E2, new LanguageEntry(SignalTypes.E2, "ESCDiagE2Connect", "", "ESCDiagE2ConnectTrue", "ESCDiagE2ConnectFalse", "EscDiagHelp_E2"), newBuffer, idxInPicB1, 0x08));
                Values.Add(new BitDescriptor(SignalTypes.ENA, new LanguageEntry(SignalTypes.ENA, "ESCDiagEStopX", "", "ESCDiagEStopXTrue", "ESCDiagEStopXFalse", "ESCDiagHelp7"), newBuffer, idxInPicB1, 0x02));
                Values.Add(new BitDescriptor(SignalTypes.LNA, new LanguageEntry(SignalTypes.LNA, "LNA", "", "true", "false", "EscDiagHelp_LNA"), newBuffer, idxNodeID, 0));
                Values.Add(new BitDescriptor(SignalTypes.NA, new LanguageEntry(SignalTypes.NA, "ESCDiagEStopL", "", "ESCDiagEStopLTrue", "ESCDiagEStopLFalse", "ESCDiagHelp8"), newBuffer, idxInPicB1, 0x01));
                Values.Add(new BitDescriptor(SignalTypes.QE, new LanguageEntry(SignalTypes.QE, "ESCDiagQInput", "", "ESCDiagQInputFalse", "ESCDiagQInputTrue", "EscDiagHelp_QE"), newBuffer, idxInPicB1, 0x20));
                Values.Add(new BitDescriptor(SignalTypes.RAE2, new LanguageEntry(SignalTypes.RAE2, "RAE2", "", "true", "false", "ESCDiagHelp9"), newBuffer, idxNodeID, 0));
                Values.Add(new BitDescriptor(SignalTypes.RES1, new LanguageEntry(SignalTypes.RES1, "RES1", "", "true", "false", "EscDiagHelp_RES1"), newBuffer, idxNodeID, 0));
                Values.Add(new BitDescriptor(SignalTypes.TEST, new LanguageEntry(SignalTypes.TEST, "TEST", "", "true", "false", "EscDiagHelp_TEST"), newBuffer, idxNodeID, 0));
                Values.Add(new BitDescriptor(SignalTypes.ZS1, new LanguageEntry(SignalTypes.ZS1, "ESCDiagSafetySW", "", "ESCDiagSafetySFalse", "ESCDiagSafetySTrue", "ESCDiagHelp4"), newBuffer, idxInPicB1, 0x10));
                Values.Add(new BitDescriptor(SignalTypes.ZS2, new LanguageEntry(SignalTypes.ZS2, "ESCDiagSafetySwPs", "", "ESCDiagSafetySPVFalse", "ESCDiagSafetySPVTrue", "ESCDiagHelp1"), newBuffer, idxNodeID, 0));
            }

            public int Level
            {
                get { return level; }
                set { level = value; }
            }

            public EscNodeType NodeType
            {
                get
                {
                    // Low nibble of byte 5 with the upper bits dropped; e.g. 0x3a gives 0x0a,
                    // which is KPS.
                    return (EscNodeType)(newBuffer[idxNodeType] & 0x0f);
                }
            }

            /// <summary>
            /// After the base copy, the node counts as faulty if any descriptor reports
            /// Error2Channel. Only the six error-masked signals can do so.
            /// </summary>
            public override void SetValues(uint[] EscBuffer, int rdPos)
            {
                base.SetValues(EscBuffer, rdPos);

                //Fehlerstatus muss in OU ausgewertet werden
                hasError = false;
                foreach (BitDescriptor bit in Values)
                {
                    if (bit.Error2Channel)
                    {
                        hasError = true;
                        break;
                    }
                }

                // Low five bits of byte 0; e.g. 0x45 gives 5.
                errorNode = (byte)(newBuffer[idxNodeID] & 0x1f);
            }

        }

        [Serializable]
        public class EscErrorProt : EscBitData, IEscData
        {
            /// <summary>
            /// Adds one descriptor per ErrorTypes member, 31 in all, in declaration order. None
            /// carries an error mask, so each Value is simply whether its single bit is set.
            /// </summary>
            public EscErrorProt(EscData p, int arraySize)
                : base(p, arraySize)
            {
                Values.Add(new BitDescriptor(ErrorTypes.ByteTo, new LanguageEntry(ErrorTypes.ByteTo, "ESCDiagErrByteTo", "", "", "", "ESCDiagHlpByteTo"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.CRC_ERR, new LanguageEntry(ErrorTypes.CRC_ERR, "ESCDiagErrCRCErr", "", "", "", "ESCDiagHlpCRCErr"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.Bit8_ERR, new LanguageEntry(ErrorTypes.Bit8_ERR, "ESCDiagErrBitErr", "", "", "", "ESCDiagHlpBitErr"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.Usart_ERR, new LanguageEntry(ErrorTypes.Usart_ERR, "ESCDiagErrUSART", "", "", "", "ESCDiagHlpUSART"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.BA_ERR, new LanguageEntry(ErrorTypes.BA_ERR, "ESCDiagErrBA", "", "", "", "ESCDiagHlpBA"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.ProtTO_ERR, new LanguageEntry(ErrorTypes.ProtTO_ERR, "ESCDiagErrProtTo", "", "", "", "ESCDiagHlpProtTo"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.CCC_Error, new LanguageEntry(ErrorTypes.CCC_Error, "CCC_Error", "", "", "", "CCC_HlpError"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.Init_ERR, new LanguageEntry(ErrorTypes.Init_ERR, "ESCDiagErrInit", "", "", "", "ESCDiagHlpInit"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.VAR_ERR, new LanguageEntry(ErrorTypes.VAR_ERR, "ESCDiagErrVar", "", "", "", "ESCDiagHlpVar"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.HDW_ERR, new LanguageEntry(ErrorTypes.HDW_ERR, "ESCDiagErrGHDW", "", "", "", "ESCDiagHlpGHDW"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.PIC, new LanguageEntry(ErrorTypes.PIC, "", "", "ESCDiagErrPICA", "ESCDiagErrPICB", "ESCDiagHlpPICA"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.COM_ERR, new LanguageEntry(ErrorTypes.COM_ERR, "ESCDiagErrCom", "", "", "", "ESCDiagHlpCom"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.SW_ERR, new LanguageEntry(ErrorTypes.SW_ERR, "ESCDiagErrSW", "", "", "", "ESCDiagHlpSW"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.Supervisor, new LanguageEntry(ErrorTypes.Supervisor, "ESCDiagErrIOCheck", "", "", "", "ESCDiagHlpIOCheck"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.Err_Prot, new LanguageEntry(ErrorTypes.Err_Prot, "ESCDiagErrProt", "", "", "", "ESCDiagHlpProt"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.Quer_ERR, new LanguageEntry(ErrorTypes.Quer_ERR, "ESCDiagErrQuer", "", "", "", "ESCDiagHlpQuer"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.RAM_ERR, new LanguageEntry(ErrorTypes.RAM_ERR, "ESCDiagErrRam", "", "", "", "ESCDiagHlpRam"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.OUT_ERR, new LanguageEntry(ErrorTypes.OUT_ERR, "ESCDiagErrOut", "", "", "", "ESCDiagHlpOut"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.RBA_OUT, new LanguageEntry(ErrorTypes.RBA_OUT, "ESCDiagErrRBA", "", "", "", "ESCDiagHlpRBA"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.RAE2_OUT, new LanguageEntry(ErrorTypes.RAE2_OUT, "ESCDiagErrRAE2", "", "", "", "ESCDiagHlpRAE2"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.RLNA_OUT, new LanguageEntry(ErrorTypes.RLNA_OUT, "ESCDiagErrRLNA", "", "", "", "ESCDiagHlpRLNA"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.RANA_OUT, new LanguageEntry(ErrorTypes.RANA_OUT, "ESCDiagErrRANA", "", "", "", "ESCDiagHlpRANA"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.RAE_OUT, new LanguageEntry(ErrorTypes.RAE_OUT, "ESCDiagErrRAE", "", "", "", "ESCDiagHlpRAE"), newBuffer));
                // These seven share the name key and differ only in the parameter key, which only
                // UpdateLanguage turns into DisplayParameter text.
                Values.Add(new BitDescriptor(ErrorTypes.NA_QUER, new LanguageEntry(ErrorTypes.NA_QUER, "ESCDiagErrQu", "ESCDiagErrNA", "", "", "ESCDiagHlpNA"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.ENA_QUER, new LanguageEntry(ErrorTypes.ENA_QUER, "ESCDiagErrQu", "ESCDiagErrENA", "", "", "ESCDiagHlpENA"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.BS_QUER, new LanguageEntry(ErrorTypes.BS_QUER, "ESCDiagErrQu", "ESCDiagErrBS", "", "", "ESCDiagHlpBS"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.QE_QUER, new LanguageEntry(ErrorTypes.QE_QUER, "ESCDiagErrQu", "ESCDiagErrQE", "", "", "ESCDiagHlpQE"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.ZS1_QUER, new LanguageEntry(ErrorTypes.ZS1_QUER, "ESCDiagErrQu", "ESCDiagErrZS1", "", "", "ESCDiagHlpZS1"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.E2_QUER, new LanguageEntry(ErrorTypes.E2_QUER, "ESCDiagErrQu", "ESCDiagErrE2", "", "", "ESCDiagHlpE2"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.ZS2_QUER, new LanguageEntry(ErrorTypes.ZS2_QUER, "ESCDiagErrQu", "ESCDiagErrZS2", "", "", "ESCDiagHlpZS2"), newBuffer));
                Values.Add(new BitDescriptor(ErrorTypes.AFAA_QUER, new LanguageEntry(ErrorTypes.AFAA_QUER, "ESCDiagErrQu", "ESCDiagErrAAAF", "", "", "ESCDiagHlpAAAF"), newBuffer));
            }

            /// <summary>
            /// Recomputes the error flag and the list of set error bits after copying the new
            /// bytes.
            /// </summary>
            public override void SetValues(uint[] EscBuffer, int rdPos)
            {
                base.SetValues(EscBuffer, rdPos);

                hasError = false;
                // The masks cover exactly the bits that have an ErrorTypes member: bit 5 of bytes
                // 1 and 4 is left out, only bit 0 of byte 5 counts, and byte 0 is not checked. So
                // hasError is true exactly when ErrorList below ends up non-empty; e.g. byte 1 =
                // 0x20 alone gives no error.
                hasError |= (newBuffer[idxInPicA0] & 0xdf) != 0;
                hasError |= (newBuffer[idxInPicA1] & 0xff) != 0;
                hasError |= (newBuffer[idxInPicB0] & 0xff) != 0;
                hasError |= (newBuffer[idxInPicB1] & 0xdf) != 0;
                hasError |= (newBuffer[idxNodeType] & 0x01) != 0;

                // Wir betrachtem SOLL immer als Fehler.
                ErrorList.Clear();
                foreach (BitDescriptor bit in Values)
                {
                    if (bit.Value)
                    {
                        ErrorList.Add(bit);
                    }
                }

                errorNode = (byte)(newBuffer[idxNodeID] & 0x1f);
            }

        }

        /// <summary>
        /// Reads one signal from a shared byte buffer. It holds one byte index and mask per
        /// channel, an optional error byte and mask, the display texts, and the bit position of
        /// each part.
        /// </summary>
        public class BitDescriptor
        {
            /// <summary>
            /// The same array as the owning record's newBuffer, so every property reads the latest
            /// data.
            /// </summary>
            private byte[] DataArray;
            private string bitName;

            private int indexA = 0;
            private byte maskA = 0x00;

            private int indexB = 0;
            private byte maskB = 0x00;

            /// <summary>
            /// A zero MaskError means the signal has no error bit; Value, Error2Channel,
            /// Error2ChannelBitSet and BitPosErr all branch on this.
            /// </summary>
            private int IndexError = 0;
            private byte MaskError = 0x00;

            /// <summary>
            /// Bit offsets counted from byte 1 of the buffer, set once by InitBitDescriptor.
            /// </summary>
            private int bitPosA = 0;
            private int bitPosB = 0;
            private int bitPosErr = 0;

            // this is the display name of the signal. Assigned when translating the data constructs
            private string displayName;
            private string displayTrue;
            private string displayFalse;
            private string displayHelp;
            private string displayParameter;
            private LanguageEntry lngObject;

            public byte MaskA
            {
                get
                {
                    return maskA;
                }
            }

            public byte MaskB
            {
                get
                {
                    return maskB;
                }
            }

            public int IndexA
            {
                get
                {
                    return indexA;
                }
            }

            public int IndexB
            {
                get
                {
                    return indexB;
                }
            }

            public string DisplayName
            {
                get
                {
                    return displayName;
                }
                set
                {
                    displayName = value;
                }
            }

            public string DisplayTrue
            {
                get
                {
                    return displayTrue;
                }
                set
                {
                    displayTrue = value;
                }
            }

            public string DisplayFalse
            {
                get
                {
                    return displayFalse;
                }
                set
                {
                    displayFalse = value;
                }
            }

            public string DisplayHelp
            {
                get
                {
                    return displayHelp;
                }
                set
                {
                    displayHelp = value;
                }
            }

            public string DisplayParameter
            {
                get
                {
                    return displayParameter;
                }
                set
                {
                    displayParameter = value;
                }
            }

            /// <summary>
            /// Picks the true or false text from the current Value. Before UpdateLanguage has run,
            /// these are the raw keys.
            /// </summary>
            public string DisplayValue
            {
                get
                {
                    if (!Value)
                    {
                        return displayFalse;
                    }
                    else
                    {
                        return displayTrue;
                    }
                }
            }

            /// <summary>
            /// True only when every bit of MaskA is set in its byte; a zero mask would always read
            /// true.
            /// </summary>
            public bool ValChanA
            {
                get
                {
                    return (DataArray[IndexA] & MaskA) == MaskA;
                }
            }

            public bool ValChanB
            {
                get
                {
                    return (DataArray[IndexB] & MaskB) == MaskB;
                }
            }

            /// <summary>
            /// Gets the value of the parameter we observe.
            /// Without an error bit it is considered to be TRUE, if either of the channels is TRUE.
            /// </summary>
            public bool Value
            {
                // Without an error mask, either channel being set is enough. With one, both
                // channels and the error bit must all be set. Example: channel bits and error bit
                // all set gives true; clearing only the error bit gives false here and true in
                // Error2Channel.
                get
                {
                    if (MaskError == 0)
                        return ValChanA || ValChanB;
                    return ValChanA && ValChanB && ((DataArray[IndexError] & MaskError) == MaskError);
                }
            }

            public bool Error2Channel
            {
                get
                {
                    // For signals with an error mask, this is true when both channels are set but
                    // the error bit is clear. Signals without an error mask never report it.
                    if (MaskError == 0)
                        return false;
                    return ((DataArray[IndexError] & MaskError) == 0) && (ValChanA && ValChanB);
                }
            }

            /// <summary>
            /// Signal-spezifischer Ausdruck für Bedeutung das Error2channel
            /// Bei Signalen mit OR-Verknüpfung zwischen den Kanälen ist bit hier gesetzt
            /// </summary>
            public bool Error2ChannelBitSet
            {
                get
                {
                    // True when every bit of the error mask is set; always false without an error
                    // mask.
                    if (MaskError == 0)
                        return false;
                    return (DataArray[IndexError] & MaskError) == MaskError;
                }
            }

            public int BitPosA
            {
                get
                {
                    return bitPosA;
                }
            }

            public int BitPosB
            {
                get
                {
                    return bitPosB;
                }
            }

            public int BitPosErr
            {
                get
                {
                    return bitPosErr;
                }
            }

            /// <summary>
            /// Holds the enum member name passed in by the constructor; BitList's string indexer
            /// looks descriptors up by it.
            /// </summary>
            public string Name
            {
                get
                {
                    return bitName;
                }
                set
                {
                    bitName = value;
                }
            }

            public LanguageEntry LanguageObject
            {
                get
                {
                    return lngObject;
                }
            }

            /// <summary>
            /// Unpacks the SignalTypes value into channel A and B index and mask. The error byte
            /// and mask come from the caller instead.
            /// </summary>
            public BitDescriptor(SignalTypes signalType, LanguageEntry lngObj, byte[] dataArray, int erridx, byte errmask)
            {
                lngObject = lngObj;
                int val = (int)signalType;
                int idx0 = (val >> 24) & 0xff;
                byte mask0 = (byte)((val >> 16) & 0xff);
                int idx1 = (val >> 8) & 0xff;
                byte mask1 = (byte)((val >> 0) & 0xff);
                InitBitDescriptor(signalType.ToString(), lngObj, dataArray, idx0, mask0, idx1, mask1, erridx, errmask);
            }

            /// <summary>
            /// The high byte gives the index and the low byte the mask, used for both channels with
            /// no error mask, so Value equals that single bit.
            /// </summary>
            public BitDescriptor(ErrorTypes errorType, LanguageEntry lngObj, byte[] dataArray)
            {
                lngObject = lngObj;
                int idx = ((int)errorType & 0xff00) >> 8;
                byte mask = (byte)((int)errorType & 0xff);
                InitBitDescriptor(errorType.ToString(), lngObj, dataArray, idx, mask, idx, mask, 0, 0);
            }

            /// <summary>
            /// Sets the name, the channel data and the precomputed bit positions. lngObj must be
            /// non-null, since its keys are read here.
            /// </summary>
            private void InitBitDescriptor(string tag, LanguageEntry lngObj, byte[] dataArray, int idx0, byte mask0, int idx1, byte mask1, int erridx, byte errmask)
            {
                bitName = tag;
                // The initial display strings are the untranslated keys; DisplayParameter is left
                // null.
                DisplayName = lngObj.MsgName;
                DisplayTrue = lngObj.MsgTrue;
                DisplayFalse = lngObj.MsgFalse;
                DisplayHelp = lngObj.MsgHelp;

                indexA = idx0;
                maskA = mask0;
                indexB = idx1;
                // Channel B takes mask0, the channel A mask, so the decoded mask1 is not stored;
                // in every SignalTypes value shown, both mask bytes are equal.
                maskB = mask0;
                IndexError = erridx;
                MaskError = errmask;
                DataArray = dataArray;

                // pos of first bit in array
                bitPosA = (IndexA - 1) * 8;
                bitPosB = (IndexB - 1) * 8;

                // add shift-offset to get real position in this byte
                byte t = MaskA;
                // Each shift moves past one clear bit until the lowest set bit is reached, adding
                // that bit's position; a zero mask stops at once. For BS, index 1 with mask 0x04
                // gives 0 + 2 = 2, and channel B at index 3 gives 16 + 2 = 18.
                for (; ((t & 0x01) != 0x01) && (t != 0x00); t >>= 1)
                {
                    bitPosA++;
                }

                t = MaskB;
                for (; ((t & 0x01) != 0x01) && (t != 0x00); t >>= 1)
                {
                    bitPosB++;
                }
                // The error position uses the same scheme; e.g. NA's error bit at byte 4 with mask
                // 0x01 gives 24. Without an error mask it is -1.
                if (MaskError != 0)
                {
                    bitPosErr = (IndexError - 1) * 8;
                    t = MaskError;
                    for (; ((t & 0x01) != 0x01) && (t != 0x00); t >>= 1)
                    {
                        bitPosErr++;
                    }
                }
                else
                {
                    bitPosErr = -1;
                }
            }
        }

        /// <summary>
        /// Common surface of node and error records: feeding raw data, reading the status and dirty
        /// flag, the descriptor lists, and the node number taken from byte 0.
        /// </summary>
        public interface IEscData
        {
            void SetValues(uint[] EscBuffer, int rdPos);

            EscNodeStatus NodeStatus { get; }

            bool IsDirty { get; set; }
            BitList Values { get; set; }
            BitList ErrorList { get; set; }
            byte ErrorNode { get; }
        }

        /// <summary>
        /// Typed wrapper over CollectionBase that holds BitDescriptor items; Add does not reject
        /// duplicates.
        /// </summary>
        public class BitList : System.Collections.CollectionBase
        {
            public BitList()
            {
            }

            public virtual void Add(BitDescriptor value)
            {
                List.Add(value);
            }

            public virtual BitDescriptor this[int index]
            {
                get
                {
                    return (BitDescriptor)List[index];
                }
                set
                {
                    List[index] = value;
                }
            }

            /// <summary>
            /// Searches linearly by Name and returns the first match, or null when no descriptor
            /// has that name.
            /// </summary>
            public virtual BitDescriptor this[string name]
            {
                get
                {
                    int index = GetIndex(name);
                    if (index == -1)
                    {
                        // not found
                        return null;
                    }
                    else
                    {
                        return (BitDescriptor)List[index];
                    }
                }
                // Replaces only an existing entry; an unknown name is ignored rather than added.
                set
                {
                    int index = GetIndex(name);
                    if (index != -1)
                    {
                        List[index] = value;
                    }
                }
            }

            /// <summary>
            /// Matches by reference, since BitDescriptor does not override Equals.
            /// </summary>
            public virtual void Remove(BitDescriptor value)
            {
                List.Remove(value);
            }

            /// <summary>
            /// Skips null entries and returns -1 when nothing matches, which both indexer branches
            /// rely on.
            /// </summary>
            private int GetIndex(string name)
            {
                for (int i = 0; i < List.Count; i++)
                {
                    BitDescriptor bd = (BitDescriptor)List[i];
                    if ((bd != null) && (bd.Name == name))
                    {
                        return i;
                    }
                }
                return -1;
            }
        }
    }
}
