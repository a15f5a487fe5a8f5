using System;
using System.Diagnostics.Contracts;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Activation;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;

namespace CrtImplementationDetails
{
    [Serializable]
    internal class ModuleLoadException : System.Exception
    {
        public const String Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public ModuleLoadException(String message, System.Exception innerException) : base(message, innerException) { }

        public ModuleLoadException(String message) : base(message) { }
    }

    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        private System.Exception _nest;
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.NestedException = (System.Exception)info.GetValue("NestedException", typeof(System.Exception));
        }

        public ModuleLoadExceptionHandlerException(String message, System.Exception innerException, System.Exception nestedException)
            : base(message, innerException)
        {
            this.NestedException = nestedException;
        }

        public System.Exception NestedException
        {
            get
            {
                return _nest;
            }
            set
            {
                _nest = value;
            }
        }

        public override String ToString()
        {
            return String.Format(formatString,
                    GetType(), Message ?? String.Empty,
                    (InnerException != null ? InnerException.ToString() : String.Empty),
                    (NestedException != null ? NestedException.ToString() : String.Empty));
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("NestedException", NestedException, typeof(System.Exception));
        }
    }

    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : System.Exception
    {
        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public OpenMPWithMultipleAppdomainsException() { }
    }

    [Serializable]
    internal class Exception : System.Exception
    {
        protected Exception(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public Exception(String message, System.Exception innerException) : base(message, innerException) { }

        public Exception(String message) : base(message) { }
    }
}
