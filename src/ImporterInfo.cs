/*
 * Keeps one XML element read from an input file and appends it under a parent element when asked.
 * Only the constructor that takes an element sets IsValid to true.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace MergeImporterInfo
{
   public class ImporterInfo
   {
        protected XElement m_infoNode;
        
        public ImporterInfo()
        {
            IsValid = false;
        }

        //Merge Constructor - eg Get existing file and construct info from this
        public ImporterInfo(XElement importerNode, XNamespace aii)
        {
            
            IsValid = true;
            m_infoNode = importerNode;
        }

        public Boolean IsValid
        {
            get;
            set;
        }


        public Boolean  WriteImporterValue(XElement parentNode, XNamespace aii)
        {
           
           // The stored node goes in with its own name, namespace and children unchanged, and the
           // method returns true in every case.
           parentNode.Add(m_infoNode);
           
            return true;
        }
   }
}
