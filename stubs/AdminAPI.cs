// Stand-in for the type-library import of the mail system's admin API, a COM server that can't be
// had here. It reads a system from XML: a <system> element with the system's values as attributes,
// <domain> children with theirs, and <postoffice> children under each domain. A domain marked
// unreadable="true" throws when an iterator reaches it. SystemClass and DomainsIteratorClass are
// shaped as COM classes so that the program gets real runtime-callable wrappers (ComRegistration.cs).
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Xml;

namespace Evveto.Formativ.Windows.AdminAPI
{
    public enum DomainTypeConstants { domPrimary, domSecondary }

    [ComImport, Guid("7A7A5744-7711-4026-8871-99438A7F24E4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface DIADSystem
    {
        void Connect(string domainPath);
        void ConnectByDN(string dn, string treeName);
        string Name { get; }
        string ObjType { get; }
        string Description { get; }
        int APIMajorVersion { get; }
        int APIMinorVersion { get; }
        string LastModifiedBy { get; }
        Domains Domains { get; }
    }

    [ComImport, Guid("3F996436-D2D7-41A2-A7C7-CE1561E0EE19"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Domains
    {
        DomainsIterator CreateIterator();
    }

    [ComImport, Guid("7338051C-49C7-4757-8FC9-42EE8BFAD005"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface DomainsIterator
    {
        void Reset();
        Domain Next();
        void Skip(int count);
    }

    [ComImport, Guid("3225EDB4-F702-4F4C-B990-C6DE2A571144"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Domain
    {
        string Name { get; }
        string Path { get; }
        string Description { get; }
        string DistinguishedName { get; }
        DomainTypeConstants DomainType { get; }
        string NDSTree { get; }
        string ObjType { get; }
        string Version { get; }
        string LastModifiedBy { get; }
        PostOffices PostOffices { get; }
    }

    [ComImport, Guid("1833C7B8-F7E1-4EB5-982C-1883D0B7077E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface PostOffices
    {
        PostOfficesIterator CreateIterator();
    }

    [ComImport, Guid("C7F71229-EF95-46EA-AB78-D277208C7147"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface PostOfficesIterator
    {
        void Reset();
        PostOffice Next();
    }

    [ComImport, Guid("C0C763D4-CE21-41E0-88C7-0DD7B811D594"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface PostOffice
    {
        string Name { get; }
        string Path { get; }
        string Description { get; }
        string DistinguishedName { get; }
        string ObjType { get; }
        string Version { get; }
        string LastModifiedBy { get; }
        string ObjectID { get; }
        bool External { get; }
        string DefaultSecurityLevel { get; }
        string AccessMode { get; }
        string DeliveryMode { get; }
    }

    [ComImport, Guid("A658FFF3-1572-40B5-8A00-989ECD405482"), ClassInterface(ClassInterfaceType.None)]
    public class SystemClass : DIADSystem
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Connect(string domainPath);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void ConnectByDN(string dn, string treeName);

        public virtual extern string Name { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern string ObjType { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern string Description { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern int APIMajorVersion { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern int APIMinorVersion { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern string LastModifiedBy { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        public virtual extern Domains Domains { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
    }

    [ComImport, Guid("05C0E8D7-66B9-4243-A054-5111CD77FD72"), ClassInterface(ClassInterfaceType.None)]
    public class DomainsIteratorClass : DomainsIterator
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Reset();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern Domain Next();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Skip(int count);
    }

    /// <summary>A domain or post office, read from its element.</summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class AdminObject : Domain, PostOffice
    {
        protected XmlElement element;

        public AdminObject(XmlElement element)
        {
            this.element = element;
        }

        public string Name => element.GetAttribute("Name");
        public string Path => element.GetAttribute("Path");
        public string Description => element.GetAttribute("Description");
        public string DistinguishedName => element.GetAttribute("DistinguishedName");
        public DomainTypeConstants DomainType => (DomainTypeConstants)Enum.Parse(typeof(DomainTypeConstants), element.GetAttribute("DomainType"));
        public string NDSTree => element.GetAttribute("NDSTree");
        public string ObjType => element.LocalName;
        public string Version => element.GetAttribute("Version");
        public string LastModifiedBy => element.GetAttribute("LastModifiedBy");
        public PostOffices PostOffices => new AdminList(element.SelectNodes("postoffice"));
        public string ObjectID => element.GetAttribute("ObjectID");
        public bool External => element.GetAttribute("External") == "true";
        public string DefaultSecurityLevel => element.GetAttribute("DefaultSecurityLevel");
        public string AccessMode => element.GetAttribute("AccessMode");
        public string DeliveryMode => element.GetAttribute("DeliveryMode");
    }

    /// <summary>The system, read from system.xml in a domain folder or from a tree file.</summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class AdminSystem : AdminObject, DIADSystem
    {
        public AdminSystem() : base(null)
        {
        }

        public void Connect(string domainPath)
        {
            element = Load(System.IO.Path.Combine(domainPath, "system.xml"));
        }

        public void ConnectByDN(string dn, string treeName)
        {
            string folder = Environment.GetEnvironmentVariable("ADMINAPI_TREES") ?? "";
            XmlElement tree = Load(System.IO.Path.Combine(folder, treeName + ".xml"));
            foreach (XmlElement item in tree.GetElementsByTagName("*"))
            {
                if (item.GetAttribute("DistinguishedName") == dn)
                {
                    element = tree;
                    return;
                }
            }
            throw new ArgumentException("No object " + dn + " in the tree " + treeName);
        }

        public int APIMajorVersion => int.Parse(element.GetAttribute("APIMajorVersion"));
        public int APIMinorVersion => int.Parse(element.GetAttribute("APIMinorVersion"));
        public Domains Domains => new AdminList(element.SelectNodes("domain"));

        private static XmlElement Load(string file)
        {
            XmlDocument document = new XmlDocument();
            document.Load(file);
            return document.DocumentElement;
        }
    }

    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class AdminList : Domains, PostOffices
    {
        private readonly XmlNodeList items;

        public AdminList(XmlNodeList items)
        {
            this.items = items;
        }

        /// <summary>Hands the iterator out as a wrapper, as the program releases it as a COM object.</summary>
        public DomainsIterator CreateIterator()
        {
            IntPtr unknown = Marshal.GetIUnknownForObject(new AdminIterator(items));
            try
            {
                return (DomainsIterator)Marshal.GetTypedObjectForIUnknown(unknown, typeof(DomainsIteratorClass));
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }

        PostOfficesIterator PostOffices.CreateIterator() => new AdminIterator(items);
    }

    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class AdminIterator : DomainsIterator, PostOfficesIterator
    {
        private readonly XmlNodeList items;
        private int position;

        public AdminIterator(XmlNodeList items)
        {
            this.items = items;
        }

        public void Reset()
        {
            position = 0;
        }

        public Domain Next() => Read();

        PostOffice PostOfficesIterator.Next() => Read();

        public void Skip(int count)
        {
            if (position + count > items.Count)
                throw new ArgumentOutOfRangeException(nameof(count));
            position += count;
        }

        private AdminObject Read()
        {
            if (position >= items.Count)
                return null;
            XmlElement item = (XmlElement)items[position++];
            if (item.GetAttribute("unreadable") == "true")
                throw new UnauthorizedAccessException("The domain " + item.GetAttribute("Name") + " can't be read");
            return new AdminObject(item);
        }
    }
}
