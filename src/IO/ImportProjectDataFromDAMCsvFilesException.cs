/*
 * Thrown by the csv import when a required input file is missing.
 */
using System;

namespace Quarovan.FlowSlide.Data.IO
{
    public class ImportProjectDataFromDAMCsvFilesException : ApplicationException
    {
        public ImportProjectDataFromDAMCsvFilesException(string message)
            : base(message) {}
    }
}
