/*
 * Defines the exception type for scanner (TWAIN) operations: it pairs an ErrorCode with a text
 * message and a stack trace held as a plain string. The static constructor fills a shared
 * code-to-text table once, and the internal code-based constructors and ResolveMessage read their
 * text from it. The Message and StackTrace overrides return the instance's own stored fields
 * rather than the values kept by System.Exception, so SetMessage, SetStackTrace and the Code
 * setter decide what callers see. Copy resolves the message first and then clones code, text and
 * trace into a new instance.
 */
using System;
using System.Collections;
using Dynamsoft.TWAIN.Enums;
using K;

namespace Dynamsoft.TWAIN
{
    /// <summary>
    /// TwainException Class
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class TwainException:System.Exception
    {
        /// <summary>
        /// Holds the code reported by Code; the constructors that take no code leave it at the
        /// enum's default value.
        /// </summary>
        private ErrorCode ErrCode;
        /// <summary>
        /// Shared by all instances and keyed by boxed ErrorCode values, so a lookup only matches
        /// when it is given an ErrorCode.
        /// </summary>
        private static Hashtable codeToMessage=null;
        static TwainException()
        {
            lock(typeof(TwainException))
            {
                // The table is built a single time for the whole process, so every later lookup
                // reads the same entries.
                if(codeToMessage==null)
                {
                    codeToMessage = new Hashtable();

                    codeToMessage.Add(ErrorCode.Succeed, "Succeeded");
                    codeToMessage.Add(ErrorCode.TWCC_BUMMER, "Failure due to unknown causes.");
                    codeToMessage.Add(ErrorCode.TWCC_LOWMEMORY, "Not enough memory to perform operation.");
                    codeToMessage.Add(ErrorCode.TWCC_NODS, "No Source Available");
                    codeToMessage.Add(ErrorCode.TWCC_MAXCONNECTIONS, "DS is connected to max possible Application.");
                    codeToMessage.Add(ErrorCode.TWCC_OPERATIONERROR, "DS or DSM reported error, Application shouldn't report this error");
                    codeToMessage.Add(ErrorCode.TWCC_BADCAP, "Unknown Capability.");
                    codeToMessage.Add(ErrorCode.TWCC_BADPROTOCOL, "Unrecognized MSG DG DAT combination.");
                    codeToMessage.Add(ErrorCode.TWCC_BADVALUE, "Data parameter out of range.");
                    codeToMessage.Add(ErrorCode.TWCC_SEQERROR, "DG DAT MSG out of expected sequence");
                    codeToMessage.Add(ErrorCode.TWCC_BADDEST, "Unknown destination Application/Source in DSM_Entry");
                    codeToMessage.Add(ErrorCode.TWCC_CAPUNSUPPORTED, "Capability not supported by source");
                    codeToMessage.Add(ErrorCode.TWCC_CAPBADOPERATION, "Operation not supported by capability");
                    codeToMessage.Add(ErrorCode.TWCC_CAPSEQERROR, "Capability has dependency on other capability");
                    codeToMessage.Add(ErrorCode.TWCC_DENIED, "File System operation is denied (file is protected)");
                    codeToMessage.Add(ErrorCode.TWCC_FILEEXISTS, "Operation failed because file already exists.");
                    codeToMessage.Add(ErrorCode.TWCC_FILENOTFOUND, "File not found");
                    codeToMessage.Add(ErrorCode.TWCC_NOTEMPTY, "Operation failed because directory is not empty");
                    codeToMessage.Add(ErrorCode.TWCC_PAPERJAM, "The feeder is jammed");
                    codeToMessage.Add(ErrorCode.TWCC_PAPERDOUBLEFEED, "The feeder detected multiple pages");
                    codeToMessage.Add(ErrorCode.TWCC_FILEWRITEERROR, "Error writing the file (meant for things like disk full conditions)");
                    codeToMessage.Add(ErrorCode.TWCC_CHECKDEVICEONLINE, "Check whether your device is online.");
                    // Language is chosen from AppInfo.IsChinese when the table is built, so a
                    // later change to that flag does not change this entry.
                    codeToMessage.Add(ErrorCode.TWERR_OPENDSM, (AppInfo.IsChinese?"打开数据源管理器失败":"Failed to Open Data Source Manager"));
                    codeToMessage.Add(ErrorCode.TWERR_SEQUENCE, "Sequence error when operation capbility");
                    codeToMessage.Add(ErrorCode.TWERR_CANCEL, "Cancel the operation");
                    codeToMessage.Add(ErrorCode.TWERR_INDEX, "Index Error");
                    codeToMessage.Add(ErrorCode.TWERR_VALUE, "Value Error");
                    codeToMessage.Add(ErrorCode.TWERR_MAXIMAGESEXCEEDED, "Exceed max images");
                    codeToMessage.Add(ErrorCode.TWERR_MOUSESHAPETRUE, "Get mouse information error");
                    codeToMessage.Add(ErrorCode.TWERR_BMP, "Bmp file save error");
                    codeToMessage.Add(ErrorCode.TWERR_EXTENSION, "Extension Error");
                    codeToMessage.Add(ErrorCode.TWERR_NOTSUPPORTIMAGE, "Not supported image type");
                    codeToMessage.Add(ErrorCode.TWERR_SYSTEM_BUSY, "System is busy now");
                    codeToMessage.Add(ErrorCode.TWERR_FTP_HANDSHAKEEXCEPTION, "FTP server handshake exception");
                    codeToMessage.Add(ErrorCode.TWERR_FTP_INVALIDPROXYUSERNAMEORPASSWORD, "Invalid FTP proxy username or password");
                    codeToMessage.Add(ErrorCode.TWERR_FTP_PROTOCOLREQUESTNOTPASS, "The request is not passed by FTP server");
                    codeToMessage.Add(ErrorCode.TWERR_FTP_NOTCONNECTREMOTESERVER, "Not connect to remote server");
                    codeToMessage.Add(ErrorCode.TWERR_FTP_MALFORMEDPASVRESULT, "Malformed PASV command result");
                    codeToMessage.Add(ErrorCode.TWERR_FTP_MALFORMEDPASVRESULTNOTSUPPORTED, "FTP Server return PASV port format that doesn't support");
                    codeToMessage.Add(ErrorCode.TWERR_PDF_ERRORINREADPDF, "Error in read pdf");
                    codeToMessage.Add(ErrorCode.TWERR_PDF_ERRORINWRITEPDF, "Error in save pdf");
                    codeToMessage.Add(ErrorCode.TWERR_INVALID_IMAGE, "The source image may be damaged");
                    codeToMessage.Add(ErrorCode.TWERR_IMAGE_ERRORBIGIMAGE, "The image width or height more than maximum support value");
                    codeToMessage.Add(ErrorCode.TWERR_UPLOADFAILEDFORTOOBIG, "The total image size more than maximum support value when uploading");
                    codeToMessage.Add(ErrorCode.TWERR_INVALIDPRINTER, "Invalid printer");
                    codeToMessage.Add(ErrorCode.OCR_ERROR, "Error in using OCR");
                    codeToMessage.Add(ErrorCode.TWERR_DEVICE_NOT_SUPPORT, "Not Supported On This Device.");
                    codeToMessage.Add(ErrorCode.TWERR_PRINT_NO_PAGE, "There is no image to print.");
                    codeToMessage.Add(ErrorCode.TWERR_OPERATION_TIMEOUT, "Time out when perform some operations.");
                }
            }
        }
        /// <summary>
        /// Exposed through Message in place of the base exception's text.
        /// </summary>
        private string errMessage="Succeeded";
        /// <summary>
        /// Stays empty unless a constructor or SetStackTrace supplies a trace, and StackTrace
        /// returns it as it is.
        /// </summary>
        private string stackTrace=string.Empty;
        /// <summary>
        ///Intialize a new instance of the TwainException class.
        /// </summary>
        public TwainException()
            : base()
        {}
        /// <summary>
        ///Intialize a new instance of the TwainException class with a specified error message.
        /// </summary>
        /// <param name="strError">A message that describes the error.</param>
        public TwainException(string strError):base(strError)
        {
            errMessage=strError;
        }
        /// <summary>
        ///Intialize a new instance of the TwainException class with a specified error error code and error message.
        /// </summary>
        /// <param name="strError">A message that describes the error.</param>
        /// <param name="errCode">Error code</param>
        public TwainException(string strError,ErrorCode errCode):base(strError)
        {
            errMessage = strError;
            ErrCode=errCode;
        }
        /// <summary>
        /// ResolveMessage runs on this instance before cloning, so the original's message (and
        /// possibly its code) can change too. The clone gets the resolved text, the same code and
        /// the stored trace string.
        /// </summary>
        internal TwainException Copy()
        {
            ResolveMessage();
            var exception=new TwainException(errMessage,ErrCode);
            exception.SetStackTrace(stackTrace);
            return exception;
        }

        /// <summary>
        /// A code that has no table entry makes the Hashtable indexer return null, so Message is
        /// then null.
        /// </summary>
        internal TwainException(ErrorCode errorCode):base((string)codeToMessage[errorCode])
        {
            errMessage=(string)codeToMessage[errorCode];
            ErrCode=errorCode;
        }
        /// <summary>
        /// Same lookup as the code-only constructor, but it also keeps a trace string supplied by
        /// the caller.
        /// </summary>
        internal TwainException(ErrorCode errorCode,string strStackTrace):base((string)codeToMessage[errorCode])
        {
            errMessage=(string)codeToMessage[errorCode];
            ErrCode=errorCode;
            stackTrace = strStackTrace;
        }

        /// <summary>
        /// Reads exception.Message and exception.StackTrace, so a null exception throws
        /// NullReferenceException. The cause is folded into the text and its trace is taken over,
        /// but it is not passed to the base class as InnerException.
        /// </summary>
        internal TwainException(ErrorCode errorCode, Exception exception)
            : base((string)codeToMessage[errorCode])
        {
            // Text is the table entry directly followed by "Cause : " and the inner message, for
            // example "No Source Available" + "Cause : " + "x" gives "No Source AvailableCause :
            // x".
            errMessage = (string)codeToMessage[errorCode] + "Cause : " + exception.Message;
            ErrCode=errorCode;
            stackTrace = exception.StackTrace;
        }

        /// <summary>
        /// No code is given, so ErrCode keeps its default value.
        /// </summary>
        internal TwainException(string strMessage,Exception exception)
            : base(strMessage)
        {
            errMessage = strMessage + "Cause : " + exception.Message;
        }

        /// <summary>
        /// Error Code
        /// </summary>
        public ErrorCode Code
        {
            get
            {
                return ErrCode;
            }
            // Setting a code rewrites the message from the table. The code itself may be replaced
            // by TWCC_BUMMER when the new code is unknown and no message text exists.
            set
            {
                this.ErrCode = value;
                ResolveMessage();
            }
        }
        /// <summary>
        /// Message text comes from the table when the code is known. Otherwise any existing text is
        /// kept. For example, TWCC_PAPERJAM with text "x" becomes "The feeder is jammed". An
        /// unknown code with "x" keeps both the code and "x". An unknown code with null or empty
        /// text becomes TWCC_BUMMER with "Failure due to unknown causes.".
        /// </summary>
        internal void ResolveMessage()
        {
            if (codeToMessage.ContainsKey(ErrCode))
            {
                errMessage = (string)codeToMessage[ErrCode];
            }
            else
            {
                // This is the only branch that changes ErrCode, and it applies only when there is
                // no text to keep.
                if (errMessage == null || errMessage.Length == 0)
                {
                    ErrCode = ErrorCode.TWCC_BUMMER;
                    errMessage = (string)codeToMessage[ErrCode];
                }
            }
        }

        /// <summary>
        /// Retrieve the related error message
        /// </summary>
        public override string Message
        {
            get
            {
                // Returns the stored field, so text set by SetMessage or ResolveMessage shows here
                // even though base.Message keeps the constructor's string.
                return errMessage;
            }
        }

        /// <summary>
        /// Replaces only the text, leaving Code as it is. A later Code set or Copy overwrites it
        /// whenever the code has a table entry.
        /// </summary>
        internal void SetMessage(string msg)
        {
            errMessage = msg;
        }

        /// <summary>
        /// Retrieve error stack trace
        /// </summary>
        public override string StackTrace
        {
            get
            {
                // Returns the stored string instead of the runtime trace, so a thrown instance
                // reports an empty trace unless one was supplied.
                return stackTrace;
            }
        }

        internal void SetStackTrace(string strTrace)
        {
            // Lets callers attach a trace captured elsewhere. Copy uses it to carry the trace into
            // the clone.
            stackTrace = strTrace;
        }

    }
}
