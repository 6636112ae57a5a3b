/*
 * Stores a named set of team names and converts it to and from a small namespaced XML text: a
 * class element holding a name and a teams list. Serialize and Deserialise are inverses for this
 * shape, and team order is kept as written.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace ValbeVel.Entity
{
    /// <summary>
    /// Holds some Groups of teams. This class is used to be able to use different settings in different situations (e.g. school/sports club)
    /// </summary>
    public class eTeamGroup
    {
        /// <summary>
        /// Name of the class
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Teams within a class
        /// </summary>
        public List<string> Teams { get; set; }

        /// <summary>
        /// Defaults to an empty name and list, so Serialize never meets a null list on a fresh
        /// object.
        /// </summary>
        public eTeamGroup()
        {
            GroupName = "";
            Teams = new List<string>();
        }

        public string Serialize()
        {
            try
            {
                XNamespace ns = "http://valbevel.velroza.example/serialization/class";
                XDocument ClassDoc = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"));
                XElement classElement = new XElement(ns + "class", new XElement(ns + "name", this.GroupName));
                ClassDoc.Add(classElement);

                XElement teamsElement = new XElement(ns + "teams");
                classElement.Add(teamsElement);
                foreach (string team in Teams)
                {
                    // Each team becomes one team element; duplicates and empty names are written
                    // as they are.
                    teamsElement.Add(new XElement(ns + "team", team));
                }
                return ClassDoc.ToString();
            }
            catch (Exception e)
            {
                throw new Exception("Failed serialising class: " + e.Message, e);
            }
        }

        public static eTeamGroup Deserialise(string ClassFile)
        {
            eTeamGroup newClass = new eTeamGroup();
            try
            {
                // A missing class, name or teams element causes a null reference, which is
                // rethrown as a parse failure with the original as the inner exception.
                XDocument ClassDoc = XDocument.Parse(ClassFile);
                newClass.GroupName = ClassDoc.Element(XName.Get("class", "http://valbevel.velroza.example/serialization/class")).Element(XName.Get("name", "http://valbevel.velroza.example/serialization/class")).Value;
                newClass.Teams = new List<string>();
                // An empty teams element gives an empty list, and team elements outside the
                // namespace are ignored.
                foreach (XElement team in ClassDoc.Element(XName.Get("class", "http://valbevel.velroza.example/serialization/class")).Element(XName.Get("teams", "http://valbevel.velroza.example/serialization/class")).Elements(XName.Get("team", "http://valbevel.velroza.example/serialization/class")))
                {
                    newClass.Teams.Add(team.Value);
                }

                return newClass;
            }
            catch (Exception e)
            {
                throw new Exception("Failed parsing class. " + e.Message, e);
            }
        }
    }
}
