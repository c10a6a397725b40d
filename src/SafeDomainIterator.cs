/*
 * Walks the Domains collection of a SystemClass through its COM iterator and recovers when
 * fetching a domain throws. On failure, Next recreates the iterator, skips to the current index
 * and retries. Each domain that still cannot be read is recorded as a "failed to access this
 * domain" entry under both the given tree node and the XML node, and the index moves past it.
 * Progress and errors are appended to the shared StringCollection log. Whenever the iterator is
 * replaced, the old one is released through Marshal.ReleaseComObject.
 */
using System;

using Evveto.Formativ.Windows.AdminAPI;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Xml;

namespace Evveto.GroupWise.SystemDiscovery
{
    public class SafeDomainIterator
    {
        /// <summary>
        /// Bounds the recovery loop in Next to MAXSKIPS + 1 = 11 rounds. It also sets how many
        /// DoEvents calls ProcessWindowsMessages makes.
        /// </summary>
        private const int MAXSKIPS = 10;
        /// <summary>
        /// Zero-based position of the domain last requested. It starts at -1 so the first Next
        /// makes it 0, and it is the skip count used during recovery.
        /// </summary>
        private int domainIndex;
        private SystemClass system;
        private DomainsIterator iterator;
        private XmlDocument xmlDoc;
        private XmlNode xmlNode;
        private TreeNode treeNode;
 
        private StringCollection scLog;

        public SafeDomainIterator(SystemClass system, StringCollection sc, 
            TreeNode treeNode, XmlNode xmlNode, XmlDocument xmlDoc)
        {
            domainIndex = -1;
            this.system = system;
            // Runs before scLog is assigned, which works because ResetIterator writes nothing to
            // the log.
            ResetIterator();
           
            scLog = sc;
            this.treeNode = treeNode;
            this.xmlDoc = xmlDoc;
            this.xmlNode = xmlNode;
            sc.Add("SafeDomainIterator() MAXSKIPS: " + MAXSKIPS);
        }

        /// <summary>
        ///  AddXmlNode
        /// </summary>
        private XmlNode AddXmlNode(string nodeName, string nodeValue, XmlNode rootNode)
        {
            XmlElement element = xmlDoc.CreateElement("", nodeName, "");
            XmlText textNode = xmlDoc.CreateTextNode(nodeValue);

            element.AppendChild(textNode);
            // With no parent node, the element is appended to the document itself and becomes its
            // root.
            if (rootNode == null)
                return xmlDoc.AppendChild(element);
            else
                return rootNode.AppendChild(element);
        }

        public void ResetIterator()
        {
            // Frees the previous COM iterator before creating a fresh one positioned at the start.
            ReleaseIterator();
            iterator = system.Domains.CreateIterator();
            iterator.Reset();
        }

        public Domain Next()
        {
            Domain domain = null;
            try
            {
                // The index is advanced before the call, so if the call throws, domainIndex
                // already names the failing position for GetDomainUsingSkip.
                domainIndex++;
                scLog.Add("SafeDomainIterator() domainIndex: " + domainIndex);
                domain = iterator.Next();
            }
            catch (System.Exception ex)
            {
                scLog.Add("SafeDomainIterator() Unable to access the domain. Error message: " + ex.Message);
                scLog.Add("");
                scLog.Add("SafeDomainIterator() Start skipping domain....");
                int skips = 0;
                bool lastItem = false;
                domain = null;
                // Example: the iterator throws at index 3. Round one retries index 3. If that
                // gives null without reaching the end, an error entry is added and domainIndex
                // becomes 4 for the next round. A recovered domain ends the loop. The end of the
                // collection, or 11 rounds, ends it with null.
                while (domain == null && skips <= MAXSKIPS)
                {
                    if (lastItem)
                    {
                        break;
                    }
                    try
                    {
                        domain = GetDomainUsingSkip(domainIndex, out lastItem);
                        if (domain == null && !lastItem)
                        {
                            scLog.Add("SafeDomainIterator() *Unable to access domain from the iterator.");
                            treeNode.Nodes.Add(new TreeNode("failed to access this domain"));
                            AddXmlNode("domain", "failed to access this domain", xmlNode);
                        }
                    }
                    catch (System.Exception ex2)
                    {
                        scLog.Add("SafeDomainIterator() Error message: " + ex2.Message);
                        domain = null;
                    }
                    finally
                    {
                        skips++;
                        // Only failed rounds move past the index. A success leaves domainIndex on
                        // the returned domain, and the iterator is already positioned after it for
                        // the next call.
                        if (domain == null)
                            domainIndex++;

                    }
                }
                scLog.Add("SafeDomainIterator() Possible last domain in the collection: " + lastItem.ToString());
                scLog.Add("SafeDomainIterator() Stop skipping domain....");
                scLog.Add("");

            }
            return domain;
        }

        private void ReleaseIterator()
        {
            if (iterator != null)
            {
                // ReleaseComObject returns the remaining reference count, so the loop repeats
                // until the wrapper holds none.
                int referenceCount = System.Runtime.InteropServices.Marshal.ReleaseComObject(iterator);
                while (referenceCount > 0)
                    referenceCount = System.Runtime.InteropServices.Marshal.ReleaseComObject(iterator);

                iterator = null;
            }
        }


        /// <summary>
        /// Rebuilds the iterator and makes up to three attempts, with accessCount going from 2 to
        /// 4, to skip currentIndex items and read the next one. A null from Next, or a Skip that
        /// throws, is treated as the end of the collection and sets lastItem. A Next that throws
        /// resets the iterator and the attempt is repeated.
        /// </summary>
        private Domain GetDomainUsingSkip(int currentIndex, out bool lastItem)
        {
            lastItem = false;
            ResetIterator();
            int accessCount = 1;
            Domain domain = null;

            scLog.Add("Retrying to access domain...");
            scLog.Add("GetDomainUsingSkip() domain index: " + currentIndex);

            while (domain == null && accessCount <= 3)
            {
                accessCount++;

                scLog.Add("GetDomainUsingSkip() accessCount: " + accessCount);
                // Lets the UI pump its messages between attempts.
                ProcessWindowsMessages();

                #region Retry getting the current item
                try
                {
                    iterator.Skip(currentIndex);
                    try
                    {
                        domain = iterator.Next();
                        if (domain == null)
                        {
                            lastItem = true;
                            break;
                        }
                    }
                    catch (System.Exception nextException)
                    {
                        domain = null;
                        ResetIterator();
                        scLog.Add("GetDomainUsingSkip() Failed to access the domain. Domain index: " + currentIndex + ". Error message: " + nextException.Message);
                    }
                }
                catch (System.Exception skipException)
                {
                    domain = null;
                    ResetIterator();
                    scLog.Add("GetDomainUsingSkip() Failed to skip the domain. Domain index: " + currentIndex + ". Error message: " + skipException.Message);
                    lastItem = true;
                    break;
                }
                #endregion
            }
            if (domain != null)
                scLog.Add("GetDomainUsingSkip() Successful to access the domain. Name: " + domain.Name);

            else
                scLog.Add("GetDomainUsingSkip() Unable to access the domain. lastItem: " + lastItem.ToString());

            return domain;
        }

        private void ProcessWindowsMessages()
        {
            // Calls DoEvents MAXSKIPS times, that is 10.
            for (int i = 0; i != MAXSKIPS; i++)
            {
                Application.DoEvents();
            }
        }
    }
}
