/*
 * Buffers process readings twice: as a table whose first column is an OLE Automation date, and as
 * a parallel list of raw seconds. AddPoints appends to both and, for live data, drops the oldest
 * entry once the time passes ProcessData.MaximumDataPoints.
 */
using System;
using System.Collections.Generic;
using System.Data;


namespace HRR.Model.Chiller
{
    public class ProcessDataContainer
    {
        public DataTable Table { get; private set; } = new DataTable();
        public List<double> Time { get; private set; } = new List<double>(ProcessData.MaximumDataPoints);

        public ProcessDataContainer()
        {
            Table.Columns.Add("DateTime", typeof(double));
            Table.Columns.Add("SetTemperature", typeof(double));
            Table.Columns.Add("InletTemperature", typeof(double));
            Table.Columns.Add("OutletTemperature", typeof(double));
            Table.Columns.Add("OutletPressure", typeof(double));
            Table.Columns.Add("FlowRate", typeof(double));
            Table.Columns.Add("HeatLoad", typeof(double));
            Table.Columns.Add("Di", typeof(double));
        }

        public void AddPoints(double time, double setTemperature, double inletTemperature, double outletTemperature, double outletPressure, double flowRate, double heatLoad, double? di = null, bool processed = false)
        {
            Time.Add(time);
            // The time argument is in seconds from ProcessData.StartTime.
            Table.Rows.Add(ProcessData.StartTime.AddSeconds(time).ToOADate(), setTemperature, inletTemperature, outletTemperature, outletPressure, flowRate, heatLoad, di);

            // Compares the time value, not the row count, with MaximumDataPoints. Processed data
            // is never trimmed, and each trim drops one entry from both collections so they stay
            // aligned.
            if (time > ProcessData.MaximumDataPoints && !processed)
            {
                Table.Rows.RemoveAt(0);
                Time.RemoveAt(0);
            }
        }

        public void Reset()
        {
            Table.Rows.Clear();
            Time.Clear();
        }
    }
}
