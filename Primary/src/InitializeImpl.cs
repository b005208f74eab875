/*
 * Registers an MEF Initialize export that shares every composed ScanWeight export through global
 * state.
 */
#region Using

using System.Collections.Generic;
using System.ComponentModel.Composition;

using Core;

#endregion

namespace Primary
{
    #region Class

    [Export(typeof(Initialize))]
    public class InitializeImpl : Initialize
    {
        [ImportMany(typeof(ScanWeight))]
        public List<ScanWeight> ScanWeightData { get; set; }

        public void Run()
        {
            // Composition must fill the list first, or null is published.
            Core.Proxy.Global.ScanWeightData = ScanWeightData;
        }
    }

    #endregion
}
