/*
 * A message-only ApplicationException subtype that callers can catch apart from other errors.
 */
using System;

namespace Quarovan.FlowSlide.Data
{
    public class SurfaceConversionException : ApplicationException
    {
        public SurfaceConversionException(string message) : base(message) { }
    }
}
