/*
 * Named weight source that delivers readings to a callback between Start and Stop.
 */
using System;

namespace Core
{
    public interface ScanWeight
    {
        string Name { get; }
        void Start(Action<ScanWeightData> dataReceived);
        void Send(string isSuccess);
        void Stop();
        
    }
}
