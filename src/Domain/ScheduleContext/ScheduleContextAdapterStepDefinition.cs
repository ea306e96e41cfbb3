/*
 * Converts step parameters between a list of code/value pairs and the XML string stored on the
 * step entity. GetDefinitionFromAttributes writes a StepDefinition root holding a Header element
 * with version "1" and a Params element with one Item per pair. GetAttributesFromDefinition reads
 * the Item elements under Params back into AttributeValueDto objects, taking their Code and Value
 * attributes.
 */
using VallaLio.Business.Schedule.Service.ScheduleContext;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
    /// <summary>
    /// Adaptador de params
    /// </summary>
    public static partial class ScheduleContextAdapter
    {
        private static ICollection<IAttributeValue> GetAttributesFromDefinition(string entityDefinition)
        {
            if (entityDefinition!=null)
            {
                // Malformed XML makes XDocument.Parse throw. An Item missing Code or Value yields
                // a null string for that field.
                var parameters = XDocument.Parse(entityDefinition).Root?.Element("Params");
                if (parameters != null)
                    return parameters.Elements("Item").Select(item => new AttributeValueDto
                    {
                        Value = (string)item.Attribute("Value"),
                        Code = (string)item.Attribute("Code")
                    }).ToList<IAttributeValue>();
            }
            // A null definition, or a root without a Params element, gives an empty list rather
            // than null.
            return new List<IAttributeValue>();
        }

        /// <summary>
        /// Converts the attributes into an XML definition.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        private static string GetDefinitionFromAttributes(this ICollection<IAttributeValue> parameters)
        {
            // For one pair with Code "a" and Value "1", the result is <StepDefinition><Header
            // StepDefinitionVer="1" /><Params><Item Code="a" Value="1"
            // /></Params></StepDefinition>, formatted with indentation. A null Code or Value makes
            // the XAttribute constructor throw.
            return new XDocument(new XElement("StepDefinition",
                new XElement("Header", new XAttribute("StepDefinitionVer", "1")),
                new XElement("Params", parameters.Select(x => new XElement("Item",
                    new XAttribute("Code", x.Code),
                    new XAttribute("Value", x.Value)))))).ToString();
        }
    }
}
