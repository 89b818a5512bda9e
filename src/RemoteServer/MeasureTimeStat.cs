/*
 * Holds the call count and total milliseconds for one timed name, as MeasureTime fills them.
 */
namespace RemoteServer
{
    internal class MeasureTimeStat
    {
        public string Name { get; set; }

        public long Calls { get; set; }

        public long Time { get; set; }

        public long Average
        {
            get
            {
                if (this.Calls == 0)
                {
                    return 0;
                }

                // Integer division truncates: a Time of 10 over 3 Calls gives 3. Zero calls give 0
                // instead of throwing.
                return this.Time / this.Calls;
            }
        }

        public override string ToString()
        {
            return "Calls: " + Calls + ", Time: " + Time + ", Average: " + Average + " ms";
        }
    }
}
