/*
 * Exception thrown by both pipe constructors when the requested maximum length is zero or
 * negative.
 */
using System;

namespace AsyncData
{
    class NoSenseZeroBufferError : Exception
    {
        public override string Message
        {
            get
            {
                return "NoSenseCreateError: buffer No Sense with Negative or Zero length";
            }            
        }
    }
}
