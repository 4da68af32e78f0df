/*
 * Exception that Scanner throws whenever a scanner call reports failure, with a message and
 * optionally the underlying cause.
 */
using System;
namespace NordeLor
{ public class
    ElbetoScannerException : System.ApplicationException
{
        public ElbetoScannerException()
        {
        }
        public ElbetoScannerException( string message ) : base( message ) {}
        public ElbetoScannerException( string message, Exception inner )
            : base( message, inner )
        {
        }
    } //ElbetoScannerException

} //namespace NordeLor
