using System;
using System.Collections.Generic;

namespace IXLANO.Games.XPlane
{
    /// <summary>
    /// One dataref the connection asks X-Plane for, with the handler its values go to. An array
    /// dataref is asked for element by element.
    /// </summary>
    public class RefDataContract
    {
        public string Name { get; set; }

        public int ArraySize { get; set; } = 1;

        public Action<RefDataSubscription> Proc { get; set; }
    }

    /// <summary>
    /// One requested value: a dataref, or one element of an array dataref, and the last value
    /// received for it.
    /// </summary>
    public class RefDataSubscription
    {
        public RefDataContract Contract { get; set; }

        public int ArrayIndex { get; set; }

        public float Value { get; set; }

        public bool AlreadyLoadedOnce { get; set; }

        /// <summary>
        /// The name sent in the RREF request: the dataref itself, or "name[i]" for element i of
        /// an array dataref, as X-Plane addresses array elements.
        /// </summary>
        public string getName()
        {
            return Contract.ArraySize > 1 ? $"{Contract.Name}[{ArrayIndex}]" : Contract.Name;
        }
    }

    /// <summary>
    /// The datarefs to request, in order. The order fixes the ids the requests carry.
    /// </summary>
    public class RefDataContractList
    {
        private readonly List<RefDataContract> contracts = new List<RefDataContract>();

        public void subscribe(string dataref, Action<RefDataSubscription> proc, int arraySize = 1)
        {
            contracts.Add(new RefDataContract { Name = dataref, Proc = proc, ArraySize = arraySize });
        }

        /// <summary>
        /// One subscription per dataref, and one per element of an array dataref.
        /// </summary>
        public List<RefDataSubscription> getSubscriptions()
        {
            var subscriptions = new List<RefDataSubscription>();
            foreach (RefDataContract contract in contracts)
            {
                for (int index = 0; index < contract.ArraySize; index++)
                {
                    subscriptions.Add(new RefDataSubscription { Contract = contract, ArrayIndex = index });
                }
            }
            return subscriptions;
        }
    }
}
