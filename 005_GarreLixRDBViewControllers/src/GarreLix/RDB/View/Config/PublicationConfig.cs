/*
 * Builds, from an XML configuration section, a table of which entity sets are published, with one
 * config type for clients and one for peers. Each handler's Create builds its config object, whose
 * constructor fills PublishTable through the shared ParseConfig.
 */
using GarreLix.RDB.Data.MembershipPlus;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Xml;
using System.Xml.Schema;

namespace GarreLix.RDB.View.Config
{
    public class PublishToClientsConfigHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            return new PublishToClientsConfig(section);
        }
    }

    public class PublishToPeersConfigHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            return new PublishToPeersConfig(section);
        }
    }

    public abstract class PublicationConfig
    {
        /// <summary>
        /// Entity sets with no publish node get no entry, and a later node with the same name
        /// overwrites an earlier one.
        /// </summary>
        public Dictionary<EntitySetType, bool> PublishTable = new Dictionary<EntitySetType, bool>();

        protected void ParseConfig(XmlNode section)
        {
            XmlNodeList pNodes = section.SelectNodes("publish");
            // The value is lower-cased before the comparison, so "TRUE" also counts, while a
            // missing attribute counts as false.
            bool enableAll = (section.Attributes["allow-all"] != null && section.Attributes["allow-all"].Value.ToLower() == "true");
            foreach (XmlNode node in pNodes)
            {
                EntitySetType eSetEnum;
                // Names that match no EntitySetType member are skipped.
                if (Enum.TryParse(node.Attributes["name"].Value, out eSetEnum))
                {
                    // A disabled entry stays published when allow-all is true: disabled="true"
                    // with allow-all="false" stores false, and any node that is not disabled
                    // stores true.
                    PublishTable[eSetEnum] = (node.Attributes["disabled"] != null && node.Attributes["disabled"].Value.ToLower() == "true")
                        ? enableAll
                        : true;
                }
            }
        }
    }

    public class PublishToClientsConfig : PublicationConfig
    {
        public PublishToClientsConfig(XmlNode section)
        {
            ParseConfig(section);
        }
    }

    public class PublishToPeersConfig : PublicationConfig
    {
        public PublishToPeersConfig(XmlNode section)
        {
            ParseConfig(section);
        }
    }
}
