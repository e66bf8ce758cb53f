/*
 * Wraps the native UPEM library behind three static operations: verifying a file, reading a file's
 * type and JSON extras, and creating a file. Each operation allocates a native context and
 * registers a log callback. It then pushes the settings from its parameter object into the context
 * one setter at a time, runs the operation and frees the context in a finally block. Input and
 * output paths are converted to their short Windows form before the library sees them. Setup
 * errors surface as ArgumentException, while the operation itself reports success as true only
 * when the native call returns zero.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Runtime.InteropServices;

using UPEM_Wrapper;
using System.Windows.Shell;

namespace SMUP
{
    public class SMUP_Helper
    {
        /// <summary>
        /// Win32 call that writes the short form of an existing path into the buffer and returns
        /// its length, or zero on failure.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint GetShortPathName(string lpszLongPath, StringBuilder lpszShortPath, uint cchBuffer);

        /// <summary>
        /// Receiver for library log messages; OnReceiveLog is bound directly as the native log
        /// callback, so its parameters match that delegate's level and text.
        /// </summary>
        public interface ILogger
        {
            void OnReceiveLog(int logLevel, string log);
        }

        #region Verify

        /// <summary>
        /// Settings for Verify. The input path and root CA are fixed by the constructor and both
        /// are required; the output path and key stay null unless set, and null means the matching
        /// setter is skipped.
        /// </summary>
        public class VerifyParams
        {
            public string FileIn { get; private set; }
            public string FileOut { get; set; }
            public string Key { get; set; }
            public string RootCa { get; private set; }
            public bool CrlValidation { get; set; }

            public ILogger Logger { get; set; }

            public VerifyParams(string FileIn, string RootCa, bool CrlValidation)
            {
                this.FileIn = FileIn;
                this.RootCa = RootCa;
                Key = null;
                FileOut = null;
                this.CrlValidation = CrlValidation;
                Logger = null;
            }
        }

        /// <summary>
        /// Registers the logger with the context when one is given, and returns true only if the
        /// library rejects the callback. The GCHandle keeps the delegate reachable so the garbage
        /// collector cannot collect it while native code may still call it. Without a logger, a
        /// handle is taken on the fallback object instead, so both paths hand back an allocated
        /// handle that callers can free unconditionally.
        /// </summary>
        private static bool SetLogInternal(out GCHandle cbHandle, out UPEM_Wrapper.UPEM_Wrapper.LogCallback callback, ulong context, ILogger logger, object fallback)
        {
            bool bLogFailed = false;
            if(logger != null)
            {
                callback = new UPEM_Wrapper.UPEM_Wrapper.LogCallback(logger.OnReceiveLog);
                cbHandle = GCHandle.Alloc(callback);

                if(UPEM_Wrapper.UPEM_Wrapper.SetLoggerCallback(context, callback) != 0)
                {
                    bLogFailed = true;
                }
            }
            else
            {
                callback = null;
                cbHandle = GCHandle.Alloc(fallback);
            }

            return bLogFailed;
        }

        /// <summary>
        /// Returns true when native verification returns zero and false for any other code; missing
        /// or rejected settings throw ArgumentException instead. The context and log handle are
        /// released in the finally block whether the body returns or throws.
        /// </summary>
        public static bool Verify(VerifyParams args)
        {
            var context = UPEM_Wrapper.UPEM_Wrapper.ContextAlloc();
            bool bResult = false;

            UPEM_Wrapper.UPEM_Wrapper.LogCallback callback;
            GCHandle handle;

            // Registration runs before the try block, but its failure is only thrown inside it, so
            // the finally block still frees the context and the handle.
            bool bFail = SetLogInternal(out handle, out callback, context, args.Logger, args);
            
            try
            {
                if (bFail) throw new ArgumentException("Set log failed");

                if (args.FileIn == null) throw new ArgumentException("The SMUP path must be specified");

                StringBuilder shortPath = new StringBuilder(260);
                // A zero return means the path could not be resolved, for example because the file
                // does not exist; the library receives the short path, not the original.
                if(GetShortPathName(args.FileIn, shortPath, (uint)shortPath.Capacity) <= 0) throw new ArgumentException("Cannot get the short version of the SMUP path");
                if(UPEM_Wrapper.UPEM_Wrapper.VerifySetInputPath(context, shortPath.ToString()) != 0) throw new ArgumentException("The SMUP path is invalid");
            
                /* optional */
                if (args.FileOut != null)
                {
                    StringBuilder shortPathOut = new StringBuilder(260);
                    
                    // Creates the output file, or truncates an existing one to zero length,
                    // because GetShortPathName fails for a path that does not exist yet.
                    File.Create(args.FileOut).Dispose();

                    if (GetShortPathName(args.FileOut, shortPathOut, (uint)shortPathOut.Capacity) <= 0) throw new ArgumentException("Cannot get the short version of the output path");
                    if(UPEM_Wrapper.UPEM_Wrapper.VerifySetOutputPath(context, shortPathOut.ToString()) != 0) throw new ArgumentException("The output path is invalid");
                }

                if (args.Key != null && UPEM_Wrapper.UPEM_Wrapper.VerifySetRecipientKey(context, args.Key) != 0) throw new ArgumentException("The key is invalid");
                
                if (args.RootCa == null) throw new ArgumentException("The root_ca has not been specified");
                if(UPEM_Wrapper.UPEM_Wrapper.VerifySetRootCa(context, args.RootCa) != 0) throw new ArgumentException("The root_ca is invalid");

                if(UPEM_Wrapper.UPEM_Wrapper.VerifySetCrlValidation(context, args.CrlValidation) != 0) throw new ArgumentException("Cannot set crl validation");
                
                bResult = UPEM_Wrapper.UPEM_Wrapper.VerifyDo(context) == 0;
            }
            finally
            {
                UPEM_Wrapper.UPEM_Wrapper.ContextFree(context);
                handle.Free();
            }

            return bResult;
        }
        #endregion


        #region GetInfo
        public class GetInfoParams
        {
            public string FileIn { get; private set; }
            public ILogger Logger { get; set; }


            public GetInfoParams(string FileIn)
            {
                this.FileIn = FileIn;
                Logger = null;
            }
        }

        /// <summary>
        /// Reads the file type and the extras JSON for args.FileIn through the native library. Both
        /// out values are assigned by the native call, so they are set whenever the method returns
        /// normally. If setup throws, the caller gets the exception instead. The bool is true only
        /// for a zero native return.
        /// </summary>
        public static bool GetInfo(GetInfoParams args, out string fileType, out string json)
        {
            var context = UPEM_Wrapper.UPEM_Wrapper.ContextAlloc();
            bool bResult = false;

            UPEM_Wrapper.UPEM_Wrapper.LogCallback callback;
            GCHandle handle;

            bool bFail = SetLogInternal(out handle, out callback, context, args.Logger, args);

            try
            {
                if (bFail) throw new ArgumentException("Set log failed");
                
                if (args.FileIn == null) throw new ArgumentException("The SMUP path must be specified");

                StringBuilder shortPath = new StringBuilder(260);
                if (GetShortPathName(args.FileIn, shortPath, (uint)shortPath.Capacity) <= 0) throw new ArgumentException("Cannot get the short version of the SMUP path");
                if(UPEM_Wrapper.UPEM_Wrapper.GetInfoSetInputPath(context, shortPath.ToString()) != 0) throw new ArgumentException("The input path cannot be set");

                bResult = UPEM_Wrapper.UPEM_Wrapper.GetInfoDoWithParams(context, out fileType, out json) == 0;
            }
            finally
            {
                UPEM_Wrapper.UPEM_Wrapper.ContextFree(context);
                handle.Free();
            }

            return bResult;
        }
        #endregion


        #region Create
        /// <summary>
        /// Settings for Create. The input path, output path and API key are required and passed to
        /// the constructor; FileOut and ApiKey can be changed later only from inside this assembly.
        /// The remaining settings are optional and skipped while null.
        /// </summary>
        public class CreateParams
        {
            public string FileIn        { get; private set; }
            public ILogger Logger       { get; set; }

            public string FileOut       { get; internal set; }
            public string SignerKey     { get; set; }
            public string SignerChain   { get; set; }
            public string FileType      { get; set; }
            public string Extras        { get; set; }

            public string ApiKey            { get; internal set; }
            public int? EncryptionMode      { get; set; }
            public string RecipientCertificatePem { get; set; }

            public CreateParams(string FileIn, string FileOut, string ApiKey)
            {
                this.FileIn = FileIn;
                this.Logger = null;
                this.FileOut = FileOut;
                this.SignerKey = null;
                this.SignerChain = null;
                this.FileType = null;
                this.Extras = null;

                this.ApiKey = ApiKey;
                this.EncryptionMode = null;
                this.RecipientCertificatePem = null;
            }
        }


        /// <summary>
        /// Builds an output file from args.FileIn using the required output path and API key plus
        /// whichever optional settings are non-null, applied in the order written here. Returns
        /// true only when the native create returns zero; a rejected setting throws
        /// ArgumentException, after which the finally block frees the context and handle.
        /// </summary>
        public static bool Create(CreateParams args)
        {
            var context = UPEM_Wrapper.UPEM_Wrapper.ContextAlloc();
            bool bResult = false;

            UPEM_Wrapper.UPEM_Wrapper.LogCallback callback;
            GCHandle handle;

            bool bFail = SetLogInternal(out handle, out callback, context, args.Logger, args);

            try
            {
                if (bFail) throw new ArgumentException("Set log failed");
                
                if (args.FileIn == null) throw new ArgumentException("The input path must be specified"); 

                StringBuilder shortPath = new StringBuilder(260);
                if (GetShortPathName(args.FileIn, shortPath, (uint)shortPath.Capacity) <= 0) throw new ArgumentException("Cannot get the short version of the SMUP path");
                if(UPEM_Wrapper.UPEM_Wrapper.CreateSetInputPath(context, shortPath.ToString()) != 0) throw new ArgumentException("The input path cannot be set");

                if (args.FileOut == null) throw new ArgumentException("The ouput path must be specified");
                // The output file must exist before its short path can be read, so it is created
                // here, or emptied if already present.
                File.Create(args.FileOut).Dispose();

                StringBuilder shortPathOut = new StringBuilder(260);
                if (GetShortPathName(args.FileOut, shortPathOut, (uint)shortPathOut.Capacity) <= 0) throw new ArgumentException("Cannot get the short version of the SMUP path");
                if(UPEM_Wrapper.UPEM_Wrapper.CreateSetOutputPath(context, shortPathOut.ToString()) != 0) throw new ArgumentException("The input path cannot be set");

                if (args.ApiKey == null) throw new ArgumentException("The API key must be specified");
                // The other setters reject any nonzero result, but this call fails only on a
                // negative one, so a positive return is accepted.
                if (UPEM_Wrapper.UPEM_Wrapper.CreateSetApiKey(context, args.ApiKey) < 0) throw new ArgumentException("The signer ca is invalid");

                /* optional stuff */
                if (args.SignerKey != null && UPEM_Wrapper.UPEM_Wrapper.CreateSetSignerKey(context, args.SignerKey) != 0) throw new ArgumentException("The signer ca is invalid");
                if (args.SignerChain != null && UPEM_Wrapper.UPEM_Wrapper.CreateSetSignerChain(context, args.SignerChain) != 0) throw new ArgumentException("The signer chain is invalid");
                if (args.FileType != null && UPEM_Wrapper.UPEM_Wrapper.CreateSetFileType(context, args.FileType) != 0) throw new ArgumentException("The file type is invalid");
                if (args.Extras != null && UPEM_Wrapper.UPEM_Wrapper.CreateSetExtras(context, args.Extras) != 0) throw new ArgumentException("Cannot set extras");
                if (args.EncryptionMode != null)
                {
                    if (UPEM_Wrapper.UPEM_Wrapper.CreateSetEncryptionMode(context, (int) args.EncryptionMode) != 0) throw new ArgumentException("Cannot set encryption mode to " + args.EncryptionMode);
                }
                if (args.RecipientCertificatePem != null && UPEM_Wrapper.UPEM_Wrapper.CreateSetRecipientCertificate(context, args.RecipientCertificatePem) != 0) throw new ArgumentException("Cannot recipient certificate");

                bResult = UPEM_Wrapper.UPEM_Wrapper.CreateDo(context) == 0;
            }
            finally
            {
                UPEM_Wrapper.UPEM_Wrapper.ContextFree(context);
                handle.Free();
            }

            return bResult;
        }

        #endregion


    }
}
