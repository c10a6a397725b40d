/*
 * This file contains all the API calls to retrieve various pieces of information
 * from GroupWise.
 */
using System;

using System.Collections.Specialized;

using Evveto.Formativ.Windows.AdminAPI;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Xml;

namespace Evveto.GroupWise.SystemDiscovery	
{
	/// <summary>
	/// This class contains all the methods required to do system discovery in GroupWise
	/// Namespace  :		Evveto.GroupWise.SystemDiscovery
	/// Class		 :		SystemManager
	/// </summary>
	public class SystemManager
	{
		private XmlDocument xmlDoc;
		private StringCollection stringCollection;
		private TreeView treeView;

		/// <summary>
		/// The collection and tree view are filled in place, so the caller sees the output once
		/// Connect returns.
		/// </summary>
		public SystemManager(StringCollection sc, TreeView treeView)
		{
			this.stringCollection = sc;
			this.treeView = treeView;

			// One document per instance collects the system, domain and post office elements
			// across the whole run.
			this.xmlDoc = new XmlDocument();

			// The declaration must be appended before any element so it stays the first child when
			// saved.
			XmlNode docNode = this.xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
			this.xmlDoc.AppendChild(docNode);

		}//end of constructor

		/// <summary>
		/// This routine directly connect to a single administrative file
		/// via the DomainPath property. This connect method works well if only one administrative
		/// file is used. However, an admin will typically maintain two or three administrative files,
		/// so the methods described below are preferred.
		/// </summary>
		/// <param name="domainPath">  
		/// The path of the domain database. This path is typically established with the 
		/// Domain Management utility. A large organization will likely have multiple GroupWise
		/// domains; any domain can be used for connection purposes. Note: A direct connection
		/// is through a domain, not a post office. The connection can later be changed to a post
		/// via this path.
		/// </param>
		/// <param name="xmlFilePath">
		/// The path of the XML file where all XML output is stored
		/// </param>
		/// <returns>true if the connection was made</returns>
		public Boolean Connect(string domainPath, string xmlFilePath)
		{
			bool connected = false;

			this.stringCollection.Add("Connect by the domain path");
			this.stringCollection.Add("Domain path: " + domainPath);

			Trace.WriteLine( "Connect() domainPath: " + domainPath );
			
			SystemClass systemObject = new SystemClass();
			
			Trace.WriteLine( "Connect() After initializing AdminAPI.SystemClas" );

			try
			{
				Trace.WriteLine( "Connect() Before calling connect() method..." );
				
				systemObject.Connect(domainPath);

				Trace.WriteLine( "Connect() After connect() method" );

				XmlNode systemNode = PrintSystemProperties(systemObject);

				// This is set only after the system properties have been read. A later failure
				// while enumerating domains throws out of the method rather than returning false.
				connected = true;
				TreeNode rootNode = new TreeNode( systemObject.Name );	
				this.treeView.Nodes.Add( rootNode );

				EnnumerateDomains( systemObject, rootNode, systemNode );
			}
			finally
			{
				//	release the COM object reference
				Marshal.ReleaseComObject( systemObject );
				systemObject = null;
				// Saving in the finally block writes whatever nodes were added before a failure,
				// and the exception still propagates. Before the system element is added the
				// document has no root, and it is not saved, so the connection's error is the one
				// the caller sees.
				if (this.xmlDoc.DocumentElement != null)
					this.xmlDoc.Save(xmlFilePath);
			}

			return connected;
		
		}//end of Connect method by domain path

		/// <summary>
		/// Print out the properties of the given system and add the
		///	system node to the XML document
		/// </summary>
		/// <param name="systemObject">The connected system</param>
		/// <returns>The XML node of the system</returns>
		private XmlNode PrintSystemProperties( SystemClass systemObject )
		{
			// The blank lines separate the sections in the text output.
			this.stringCollection.Add("");
			this.stringCollection.Add( "System properties..." );

			this.stringCollection.Add( "Name: " + systemObject.Name );
			this.stringCollection.Add( "ObjType: " + systemObject.ObjType );
			this.stringCollection.Add( "Description: " + systemObject.Description );
			this.stringCollection.Add( "APIMajorVersion: " + systemObject.APIMajorVersion );
			this.stringCollection.Add( "APIMinorVersion: " + systemObject.APIMinorVersion );
			this.stringCollection.Add( "LastModifiedBy: " + systemObject.LastModifiedBy );

			this.stringCollection.Add("");

			// The system element becomes the document root, and every domain element hangs beneath
			// it.
			return AddXmlNode("system", systemObject.Name, null);
		}//end PrintSystemProperties

		/// <summary>
		/// Print out the properities associated with the given Domain.
		/// </summary>
		/// <param name="domain">
		/// The domain to print out the properties for
		/// </param>
		/// <param name="printPOProperties">
		/// Boolean: if true we need to ennumerate PO's and print the properties for each,
		///	otherwise only the domain properties are printed.
		/// </param>
		private void PrintDomainProperties( Domain domain, bool printPOProperties, XmlNode parentNode, TreeNode domainTreeNode)
		{
			this.stringCollection.Add("Name: " + domain.Name);
			this.stringCollection.Add("Path: " + domain.Path);
			this.stringCollection.Add("Description: " + domain.Description);
			this.stringCollection.Add("DistinguishedName: " + domain.DistinguishedName);
			this.stringCollection.Add("DomainType: " + domain.DomainType);
			// The flag is true only when the domain type equals domPrimary.
			bool isPrimaryDomain = domain.DomainType == DomainTypeConstants.domPrimary;

			this.stringCollection.Add("Primary Domain: " + isPrimaryDomain);
			this.stringCollection.Add("NDSTree: " + domain.NDSTree);
			this.stringCollection.Add("ObjType: " + domain.ObjType);
			this.stringCollection.Add("Version: " + domain.Version);
			this.stringCollection.Add("LastModifiedBy: " + domain.LastModifiedBy);

			// The domain element is created before the post offices are listed, so their elements
			// nest inside it.
			XmlNode domainNode = AddXmlNode("domain", domain.Name, parentNode);

			if(printPOProperties)
			{
				this.stringCollection.Add("");
				this.stringCollection.Add("Available Post Offices in '" + domain.Name + "' domain...");

				EnnumeratePostOffice(domain,domainNode, domainTreeNode );
			}
		}//end PrintDomainProperties

		/// <summary>
		/// Ennumerate the domains in the GroupWise system
		/// </summary>
		private void EnnumerateDomains( SystemClass systemObject, TreeNode rootNode, XmlNode rootXmlNode )
		{
			// The iterator receives the same output collection, tree root and XML document, so
			// anything it writes appears alongside this class's output.
			SafeDomainIterator iterator = 
				new SafeDomainIterator(systemObject, this.stringCollection, rootNode, rootXmlNode, this.xmlDoc );
			Domain domain = iterator.Next();
			// A null from Next ends the loop, and if there are no domains the tree root stays
			// childless.
			while (domain != null)
			{

				// The tree node is added before the properties are printed, so post offices can
				// attach to it during enumeration.
				TreeNode theNode = new TreeNode( domain.Name );
				rootNode.Nodes.Add( theNode );

				// Debug output portion
				this.stringCollection.Add("");
				this.stringCollection.Add( "Domain properties..." );

				PrintDomainProperties(domain, true, rootXmlNode, theNode);
				
				this.stringCollection.Add("");
			
				domain = iterator.Next() ;
			}
		}//end of EnnumerateDomains

		/// <summary>
		/// Online Connection 2: Connect via DistinguishedName 
		/// A connection can also be made directly to an user object in NDS. The object's
		/// distinguished name is supplied along with a specific tree name.
		/// </summary>
		/// <param name="dn">The distinguished name of the object</param>
		/// <param name="treeName">The name of the tree</param>
		/// <param name="xmlFilePath">
		/// The path of the XML file the XML is stored in
		/// </param>
		/// <returns>true if the connection was made</returns>
		public Boolean Connect(string dn, string treeName, string xmlFilePath)
		{
			bool connected = false;

			this.stringCollection.Add("Connect by the DN");
			this.stringCollection.Add( "DN: " + dn);
			this.stringCollection.Add( "Tree: " + treeName);

			Trace.WriteLine( "Connect() DN: " + dn );
			Trace.WriteLine( "Connect() Tree: " + treeName );

			// Only the empty string is rejected before the COM object is created, so a null dn
			// still goes on to ConnectByDN.
			if(dn == string.Empty)
				return connected;

			SystemClass systemObject = new SystemClass();

			Trace.WriteLine( "Connect() After initializing AdminAPI.SystemClas" );
			
			try
			{
				Trace.WriteLine( "Connect() Before calling ConnectByDN() method..." );

				systemObject.ConnectByDN(dn, treeName);

				Trace.WriteLine( "Connect() After ConnectByDN" );



				XmlNode systemNode = PrintSystemProperties(systemObject);

				connected = true;
				TreeNode rootNode = new TreeNode( systemObject.Name );	//name of the system
				this.treeView.Nodes.Add( rootNode );

				EnnumerateDomains( systemObject, rootNode, systemNode );
			}
			finally
			{
				//	release the COM object reference
				Marshal.ReleaseComObject( systemObject );
				systemObject = null;
				// The file is saved here whether or not the connection succeeded, once the system
				// element is there; a run that failed before it leaves the file at xmlFilePath as it
				// was, and the connection's error is the one the caller sees.
				if (this.xmlDoc.DocumentElement != null)
					this.xmlDoc.Save(xmlFilePath);

			}

			return connected;
		}//end Connect by DN

		private void EnnumeratePostOffice(Domain domain, XmlNode parentNode, TreeNode domainTreeNode)
		{
			PostOfficesIterator iterator = domain.PostOffices.CreateIterator();
			// Reset puts the iterator at the start before the first Next.
			iterator.Reset();
			PostOffice postOffice = iterator.Next();
			// A domain with no post offices leaves its tree and XML nodes without children.
			while (postOffice != null)
			{
				this.stringCollection.Add("");

				PrintPostOfficeProperties(postOffice);
				domainTreeNode.Nodes.Add(new TreeNode(postOffice.Name));

				// Post office elements are children of the domain element passed in, with the name
				// as their text.
				AddXmlNode("postoffice", postOffice.Name, parentNode);

				this.stringCollection.Add("");
				
				postOffice = iterator.Next();
			}
		}//end of EnnumeratePostOffice

		private void PrintPostOfficeProperties(PostOffice postOffice)
		{
			this.stringCollection.Add("Name: " + postOffice.Name);
			this.stringCollection.Add("Path: " + postOffice.Path);
			this.stringCollection.Add("Description: " + postOffice.Description);
			this.stringCollection.Add("DistinguishedName: " + postOffice.DistinguishedName);
			this.stringCollection.Add("ObjType: " + postOffice.ObjType);
			this.stringCollection.Add("Version: " + postOffice.Version);
			this.stringCollection.Add("LastModifiedBy: " + postOffice.LastModifiedBy);
			this.stringCollection.Add("ObjectID: " + postOffice.ObjectID);
			this.stringCollection.Add("External: " + postOffice.External);
			this.stringCollection.Add("DefaultSecurityLevel: " + postOffice.DefaultSecurityLevel);
			this.stringCollection.Add("AccessMode: " + postOffice.AccessMode);
			this.stringCollection.Add("DeliveryMode: " + postOffice.DeliveryMode);
		}//end PrintPostOfficeProperties

		private XmlNode AddXmlNode( string nodeName, string nodeValue, XmlNode rootNode )
		{
			// The empty prefix and namespace keep the element names unqualified in the saved XML.
			XmlElement node = this.xmlDoc.CreateElement("", nodeName, "");
			XmlText textNode = this.xmlDoc.CreateTextNode( nodeValue );
			node.AppendChild( textNode );

			// A null parent makes the node the document element. An XmlDocument accepts only one,
			// so a second null-parent call on the same instance throws. Each SystemManager can
			// therefore complete only one Connect call.
			if( rootNode == null )
				return this.xmlDoc.AppendChild( node );
			else
				return rootNode.AppendChild( node );

		}//end AddXmlNode

	}//end of SystemManager
}
