/*
 * Event data that carries the FastReport Report an event is about.
 */
using System;
using FastReport;

namespace RelatorioFastReport
{
    public class FastReportEventArgs : EventArgs
    {
        public FastReportEventArgs(Report report)
        {
            Report = report;
        }

        public Report Report { get; }
    }
}
