/*
 * Statistics of one completed tag read, built at the end of CommunicationTask.Read. The setters
 * are private, so the values stay fixed after construction. MsPerMeasurement gives 0 when nothing
 * new was read; otherwise, for example, 1200 ms for 300 measurements gives 4.
 */
namespace ObsaTix
{
    public class ConnectionInfo
    {
        public int DroppedPackages { get; private set; }
        public long TotalTimeMs { get; private set; }
        public int NewMeasurementsCount { get; private set; }
        public long ReadMeasurementsTimeMs { get; private set; }
        public double MsPerMeasurement => NewMeasurementsCount == 0 ? 0 : ReadMeasurementsTimeMs / (double)NewMeasurementsCount;

        public ConnectionInfo(int droppedPackages, long totalTimeMs, int newMeasurementsCount, long readMeasurementsTimeMs)
        {
            DroppedPackages = droppedPackages;
            TotalTimeMs = totalTimeMs;
            NewMeasurementsCount = newMeasurementsCount;
            ReadMeasurementsTimeMs = readMeasurementsTimeMs;
        }
    }
}
