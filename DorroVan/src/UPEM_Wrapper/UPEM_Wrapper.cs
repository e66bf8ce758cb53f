/*
 * Binds the entry points of upem.dll with the cdecl convention and exposes them as static methods
 * that take a 64-bit context value. Each public method only narrows the context to the library's
 * 32-bit handle and forwards its arguments, returning the library's int status unchanged; callers
 * treat zero as success. Strings in both directions, including the log callback text and the two
 * out strings of the info call, go through UTF8StringMarshaler. A context comes from ContextAlloc,
 * receives the setters for one operation, is run by the matching Do method and must be released
 * with ContextFree.
 */
using System;
using System.Runtime.InteropServices;

namespace UPEM_Wrapper
{
    public class UPEM_Wrapper
    {
        /// <summary>
        /// Library name shared by every import below; the runtime resolves and loads it when the
        /// first import is called.
        /// </summary>
        public const string libUPEM = "upem.dll";

        /// <summary>
        /// Shape of the log function handed to the library: a level plus a message whose native
        /// UTF-8 text the custom marshaler turns into a managed string before the managed target
        /// runs. The delegate must stay reachable for as long as the library may call it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void LogCallback(int logLevel,[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "UPEM_Wrapper.UTF8StringMarshaler")] string log);

        /// <summary>
        /// Context handles are 32-bit on the native side; the public API widens them to 64 bits.
        /// </summary>
        [DllImport(libUPEM, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern UInt32 libupem_ctx_alloc();
        [DllImport(libUPEM, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern void libupem_ctx_free(UInt32 ctx);

        [DllImport(libUPEM, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern int libupem_verify_do(UInt32 ctx);
        [DllImport(libUPEM, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern int libupem_verify_set_input_path(UInt32 ctx, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "UPEM_Wrapper.UTF8StringMarshaler")] string upem_input_path);
        [DllImport(libUPEM, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern int libupem_verify_set_output_path(UInt32 ctx, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "UPEM_Wrapper.UTF8StringMarshaler")] string orig_output_path);
        [DllImport(libUPEM, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern int libupem_verify_set_recipient_key(UInt32 ctx, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "UPEM_Wrapper.UTF8StringMarshaler")] string recipient_key);
        [DllImport(libUPEM, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern int libupem_verify_set_root_ca(UInt32 ctx, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "UPEM_Wrapper.UTF8StringMarshaler")] string root_ca);
        /// <summary>
        /// A C# bool parameter is marshaled by default as a 4-byte Win32 BOOL, so the library
        /// receives 0 or 1 in a 32-bit slot.
        /// </summary>
        [DllImport(libUPEM, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern int libupem_verify_set_crl_validation(UInt32 ctx, bool do_crl_validation);
        /// <summary>
        /// Only a function pointer crosses to native code; this call does not keep alive the
        /// managed delegate the pointer comes from.
        /// </summary>
        [DllImport(libUPEM, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern int libupem_logger_set_preformatted(UInt32 ctx, LogCallback log_cb);

        [DllImport(libUPEM, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern int libupem_getinfo_set_input_path(UInt32 ctx, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "UPEM_Wrapper.UTF8StringMarshaler")] string upem_input_path);
        /// <summary>
        /// The library produces both out strings, and the custom marshaler converts them from UTF-8
        /// after the call returns; a null native pointer becomes a null string.
        /// </summary>
        [DllImport(libUPEM, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern int libupem_getinfo_do_with_params(UInt32 ctx, 
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "UPEM_Wrapper.UTF8StringMarshaler")] out string filetype,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "UPEM_Wrapper.UTF8StringMarshaler")] out string extrasAsJSON);

        [DllImport(libUPEM, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern int libupem_create_do(UInt32 ctx);
        [DllImport(libUPEM, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern int libupem_create_set_input_path(UInt32 ctx, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "UPEM_Wrapper.UTF8StringMarshaler")] string original_contents_path);
        [DllImport(libUPEM, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern int libupem_create_set_output_path(UInt32 ctx, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "UPEM_Wrapper.UTF8StringMarshaler")] string output_upem_path);
        [DllImport(libUPEM, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern int libupem_create_set_signer_key(UInt32 ctx, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "UPEM_Wrapper.UTF8StringMarshaler")] string signer_key_pem);
        [DllImport(libUPEM, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern int libupem_create_set_signer_chain(UInt32 ctx, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "UPEM_Wrapper.UTF8StringMarshaler")] string signer_chain_pem);
        [DllImport(libUPEM, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern int libupem_create_set_file_type(UInt32 ctx, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "UPEM_Wrapper.UTF8StringMarshaler")] string file_type);
        [DllImport(libUPEM, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern int libupem_create_set_extras(UInt32 ctx, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "UPEM_Wrapper.UTF8StringMarshaler")] string extras_as_json);
        [DllImport(libUPEM, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern int libupem_create_set_encryption_mode(UInt32 ctx, int enc_mode);
        [DllImport(libUPEM, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern int libupem_create_set_recipient_certificate(UInt32 ctx, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "UPEM_Wrapper.UTF8StringMarshaler")] string recipient_cert_pem);

        /// <summary>
        /// CreateSetApiKey uses this on the same context as the create setters.
        /// </summary>
        [DllImport(libUPEM, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern int libupem_uas_set_apikey(UInt32 ctx, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "UPEM_Wrapper.UTF8StringMarshaler")] string api_key);

        /// <summary>
        /// Narrows a public 64-bit context to the library's 32-bit handle by keeping its low 32
        /// bits. Values from ContextAlloc round-trip unchanged because they started as 32-bit: 0x7
        /// stays 7. Higher bits are dropped, so 0x100000007 would also become 7.
        /// </summary>
        static UInt32 ToLibContext(UInt64 ctx)
        {
            return (UInt32)ctx;
        }

        /// <summary>
        /// Widens the library's 32-bit handle to 64 bits, so the upper 32 bits of the result are
        /// zero.
        /// </summary>
        public static UInt64 ContextAlloc()
        {
            return libupem_ctx_alloc();
        }

        /// <summary>
        /// Releases a context; the helper methods call this in a finally block after every
        /// operation.
        /// </summary>
        public static void ContextFree(UInt64 ctx)
        {
            libupem_ctx_free(ToLibContext(ctx));
        }

        public static int VerifyDo(UInt64 ctx)
        {
            return libupem_verify_do(ToLibContext(ctx));
        }
        public static int VerifySetInputPath(UInt64 ctx, string upem_input_path)
        {
            return libupem_verify_set_input_path(ToLibContext(ctx), upem_input_path);
        }
        public static int VerifySetOutputPath(UInt64 ctx, string orig_output_path)
        {
            return libupem_verify_set_output_path(ToLibContext(ctx), orig_output_path);
        }
        public static int VerifySetRecipientKey(UInt64 ctx, string recipient_key)
        {
            return libupem_verify_set_recipient_key(ToLibContext(ctx), recipient_key);
        }
        public static int VerifySetRootCa(UInt64 ctx, string root_ca)
        {
            return libupem_verify_set_root_ca(ToLibContext(ctx), root_ca);
        }
        public static int VerifySetCrlValidation(UInt64 ctx, bool do_crl_validation)
        {
            return libupem_verify_set_crl_validation(ToLibContext(ctx), do_crl_validation);
        }
        /// <summary>
        /// Forwards the callback delegate. Callers must keep the delegate referenced until the
        /// context is freed, as SMUP_Helper does with a GCHandle.
        /// </summary>
        public static int SetLoggerCallback(UInt64 ctx, LogCallback log_cb)
        {
            return libupem_logger_set_preformatted(ToLibContext(ctx), log_cb);
        }


        public static int GetInfoSetInputPath(UInt64 ctx, string path)
        {
            return libupem_getinfo_set_input_path(ToLibContext(ctx), path);
        }
        /// <summary>
        /// Returns the library status; the out strings hold whatever the library wrote, converted
        /// to managed strings.
        /// </summary>
        public static int GetInfoDoWithParams(UInt64 ctx, out string filetype, out string extrasAsJSON)
        {
            return libupem_getinfo_do_with_params(ToLibContext(ctx), out filetype, out extrasAsJSON);
        }

        public static int CreateDo(UInt64 ctx)
        {
            return libupem_create_do(ToLibContext(ctx));
        }
        public static int CreateSetInputPath(UInt64 ctx, string originalContentsPath)
        {
            return libupem_create_set_input_path(ToLibContext(ctx), originalContentsPath);
        }
        public static int CreateSetOutputPath(UInt64 ctx, string outputUPEMPath)
        {
            return libupem_create_set_output_path(ToLibContext(ctx), outputUPEMPath);
        }
        public static int CreateSetSignerKey(UInt64 ctx, string signerKeyPem)
        {
            return libupem_create_set_signer_key(ToLibContext(ctx), signerKeyPem);
        }
        public static int CreateSetSignerChain(UInt64 ctx, string signerChainyPem)
        {
            return libupem_create_set_signer_chain(ToLibContext(ctx), signerChainyPem);
        }
        public static int CreateSetFileType(UInt64 ctx, string fileType)
        {
            return libupem_create_set_file_type(ToLibContext(ctx), fileType);
        }
        public static int CreateSetExtras(UInt64 ctx, string extrasAsJson)
        {
            return libupem_create_set_extras(ToLibContext(ctx), extrasAsJson);
        }
        public static int CreateSetEncryptionMode(UInt64 ctx, int encryptionMode)
        {
            return libupem_create_set_encryption_mode(ToLibContext(ctx), encryptionMode);
        }
        /// <summary>
        /// Receives the recipient certificate PEM from Create and forwards it to the
        /// recipient-certificate export.
        /// </summary>
        public static int CreateSetRecipientCertificate(UInt64 ctx, string signerChainPem)
        {
            return libupem_create_set_recipient_certificate(ToLibContext(ctx), signerChainPem);
        }
        /// <summary>
        /// Forwards the API key; Create treats only a negative result as failure here.
        /// </summary>
        public static int CreateSetApiKey(UInt64 ctx, string apiKey)
        {
            return libupem_uas_set_apikey(ToLibContext(ctx), apiKey);
        }

    }
}
