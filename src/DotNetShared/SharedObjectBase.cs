/*
 * Base of the objects that are saved to XML with an id of their own. Subclasses write and read
 * their collections as attributes of the element the caller has opened.
 */
using System;
using System.Xml;

namespace ZenriVel.DotNetShared
{
    public abstract class SharedObjectBase
    {
        protected readonly string id;

        protected SharedObjectBase(string newid)
        {
            // No id given means a new object, which gets a new unique id.
            id = String.IsNullOrEmpty(newid) ? Guid.NewGuid().ToString() : newid;
        }

        public virtual void WriteXmlCollections(XmlWriter writer)
        {
        }

        public virtual void ReadXmlCollections(XmlReader reader)
        {
        }
    }
}
