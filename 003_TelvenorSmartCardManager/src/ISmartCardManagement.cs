/*
 * Disposable contract that lists the card readers, both by name and as managers, and looks up a
 * single reader by its name.
 */
using System;
using System.Collections.Generic;

namespace Telvenor.SmartCardManager
{
    public interface ISmartCardManagement : IDisposable
    {
        List<String> ReaderNames { get; }

        List<ISmartCardManager> Readers { get; }

        ISmartCardManager GetReader(String name);
    }
}
