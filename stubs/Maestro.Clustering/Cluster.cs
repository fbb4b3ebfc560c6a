// Stand-in for Maestro.Clustering, the wrapper of Windows failover clustering (the cluster API):
// this machine is no cluster node, so opening the cluster fails as it does on a Windows host
// without the cluster service. The types carry the members the program calls.
using System;
using System.Collections.Generic;

namespace Maestro.Clustering
{
    public enum ClusterResourceState
    {
        Unknown,
        Online,
        OnlinePending
    }

    public class Cluster
    {
        public Cluster()
        {
            throw new InvalidOperationException("This computer is not a node of a failover cluster.");
        }

        public List<ClusterResourceGroup> ResourceGroups { get; private set; }

        public ClusterResourceGroup FindGroup(string name)
        {
            return ResourceGroups.Find(g => g.Name == name);
        }
    }

    public class ClusterResourceGroup
    {
        public string Name { get; set; }
        public List<ClusterResource> Resources { get; private set; }
        public MaestroServiceResource MaestroServiceResource { get; private set; }
        public PrintSpoolerResource PrintSpoolerResource { get; private set; }
        public List<PhysicalDiskResource> PhysicalDiskResources { get; private set; }

        public void CreateMaestroServiceResource(string storageDirectory)
        {
            throw new InvalidOperationException("No cluster.");
        }

        public void DeleteResource(string name)
        {
            throw new InvalidOperationException("No cluster.");
        }

        public void CreatePrintSpoolerResource(string spoolDirectory)
        {
            throw new InvalidOperationException("No cluster.");
        }
    }

    public class ClusterResource
    {
        public string Name { get; set; }
        public ClusterResourceState State { get; protected set; }
        public void Online(int timeoutMilliseconds) { throw new InvalidOperationException("No cluster."); }
        public void Offline(int timeoutMilliseconds) { throw new InvalidOperationException("No cluster."); }
    }

    public class MaestroServiceResource : ClusterResource
    {
        public string StorageDirectory { get; set; }
    }

    public class PrintSpoolerResource : ClusterResource
    {
        public string DefaultSpoolDirectory { get; set; }
    }

    public class DiskPartition
    {
        public string DeviceName { get; set; }
    }

    public class PhysicalDiskResource : ClusterResource
    {
        public List<DiskPartition> Partitions { get; private set; }

        public DiskPartition FindPartition(string path)
        {
            return Partitions.Find(p => path.StartsWith(p.DeviceName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
