/*
 * Exception thrown by Sliq2DTransformation.ThrowIfTrue with the given message.
 */
using System;

namespace Quarovan.FlowSlide.Data
{
    public class Sliq2DTransformationException : ApplicationException
    {
        public Sliq2DTransformationException(string message) : base(message)
        {
        }
    }
}
