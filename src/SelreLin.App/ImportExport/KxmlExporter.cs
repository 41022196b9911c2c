/*
 * Turns a competition and its related entities into a DataSet and writes it as XML. Export first
 * builds one DataTable per entity collection through ToDataTable, which uses reflection to map
 * simple properties to columns. Only after all tables exist does it link child tables to their
 * parents with AddIdRelation, using Id columns and nested relations. WriteSet then serializes the
 * set, reloads it as an XDocument and stamps the application version on the root element before
 * saving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using SelreLin.Core.Data;
using SelreLin.App.Data.Entities;
using Application = System.Windows.Forms.Application;
using System.Xml.Linq;

namespace SelreLin.App.ImportExport
{
    /// <summary>
    /// Exports a competition as a KXML file
    /// </summary>
    public class KxmlExporter
    {
        /// <summary>
        /// DataSet.WriteXml uses this name as the root element of the written file.
        /// </summary>
        public const string DataSetName = "K-Jump";

        /// <summary>
        /// Exports the specified competition.
        /// </summary>
        /// <param name="competition">The competition.</param>
        /// <param name="path">The path.</param>
        public void Export(Competition competition, string path)
        {
            var set = new DataSet(DataSetName);

            // Data need to be pre-added so that nested tables reference them (lap times, jump lengths, marking awards, ..)
            set.Tables.Add(ToDataTable(competition.HillsInfo.Select(x => x.Hill)));
            // Distinct keeps a data competitor shared by several competitors from producing
            // repeated rows, as far as the type's equality counts them the same.
            set.Tables.Add(ToDataTable(competition.Competitors.Select(x => x.DataCompetitor).Distinct()));
            // With teams enabled only team class courses are exported; otherwise courses of
            // classes and master classes are merged, so a course used by both appears once.
            set.Tables.Add(ToDataTable(
                competition.EnableTeams
                    ? competition.TeamClasses.Select(x => x.Course).Distinct()
                    : competition.Classes
                        .Select(x => x.Course)
                        .Union(competition.MasterClasses.Select(x => x.Course))
                        .Distinct()));

            // The competition becomes a one-row table that most later relations use as their
            // parent.
            set.Tables.Add(ToDataTable(new[] { competition }));
            set.Tables.Add(ToDataTable(competition.HillsInfo));
            set.Tables.Add(ToDataTable(competition.Classes));
            // The explicit names replace the type names, and the AddIdRelation calls below must
            // use these same names ("RoundInfo", "ClassRoundInfo", "Round").
            set.Tables.Add(ToDataTable(competition.Rounds, "RoundInfo"));
            set.Tables.Add(ToDataTable(competition.Classes.SelectMany(x => x.ClassRounds), "ClassRoundInfo"));
            set.Tables.Add(ToDataTable(competition.TeamClasses));
            set.Tables.Add(ToDataTable(competition.Classes.SelectMany(x => x.LapsInfo)));
            set.Tables.Add(ToDataTable(competition.JumpingTeams));
            set.Tables.Add(ToDataTable(competition.Competitors));
            set.Tables.Add(ToDataTable(competition.Competitors.SelectMany(x => x.Jumps), "Round"));
            set.Tables.Add(ToDataTable(competition.Competitors.SelectMany(x => x.Laps)));
            set.Tables.Add(ToDataTable(competition.MasterClasses));
            set.Tables.Add(ToDataTable(competition.MissingBibs));

            // Each call needs a child column named parent plus "Id", e.g. HillInfo needs
            // CompetitionId; if it is missing, AddIdRelation throws.
            AddIdRelation(set, "HillInfo", "Competition");
            AddIdRelation(set, "Class", "Competition");
            AddIdRelation(set, "RoundInfo", "Competition");
            AddIdRelation(set, "TeamClass", "Competition");
            AddIdRelation(set, "JumpingTeam", "Competition");
            AddIdRelation(set, "ClassRoundInfo", "Class");
            AddIdRelation(set, "LapInfo", "Class");
            AddIdRelation(set, "Competitor", "Competition");
            AddIdRelation(set, "Round", "Competitor");
            AddIdRelation(set, "Lap", "Competitor");
            AddIdRelation(set, "MasterClass", "Competition");
            AddIdRelation(set, "MissingBib", "Competition");

            WriteSet(set, path);
        }

        /// <summary>
        /// Writes the dataset to the specified file name
        /// </summary>
        /// <param name="ds">The dataset.</param>
        /// <param name="fileName">Name of the file.</param>
        private void WriteSet(DataSet ds, string fileName)
        {
            using MemoryStream memStream = new();
            // Save dataset to memory stream for post-modification (adding version)
            ds.WriteXml(memStream);
            // WriteXml leaves the stream at its end, so without rewinding XDocument.Load would
            // find nothing to read.
            memStream.Seek(0, SeekOrigin.Begin);
            var tempXml = XDocument.Load(memStream);
            tempXml.Root.SetAttributeValue("version", Application.ProductVersion);
            tempXml.Save(fileName);
        }

        /// <summary>
        /// Converts to a datatable.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data">The data.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <returns></returns>
        private DataTable ToDataTable<T>(IEnumerable<T> data, string tableName = null)
        {
            PropertyInfo[] props = typeof(T).GetProperties();
            var columnProps = new List<PropertyInfo>();

            // By default the table is named after the element type, e.g. HillInfo, which is the
            // name the relations refer to.
            if (tableName == null)
            {
                tableName = typeof(T).Name;
            }

            var table = new DataTable { TableName = tableName };
            foreach (var prop in props)
            {
                // Error flags, read-only properties, ignored or unmapped properties and collection
                // properties never become columns.
                if (prop.Name == "Error"
                    || prop.Name == "HasError"
                    || prop.GetSetMethod() == null
                    || Attribute.IsDefined(prop, typeof(System.Xml.Serialization.XmlIgnoreAttribute))
                    || Attribute.IsDefined(prop, typeof(System.ComponentModel.DataAnnotations.Schema.NotMappedAttribute))
                    || prop.PropertyType.Name.Contains("Collection") // quick fix to not add entities collections as columns (catched in next if)
                    || typeof(System.Collections.Generic.ICollection<EntityBase>).IsAssignableFrom(prop.PropertyType))
                {
                    continue;
                }

                // Only types from System namespaces and enums become columns, so navigation
                // properties to other entities are dropped and only their Id properties are
                // exported.
                if (prop.PropertyType.Namespace?.StartsWith("System") ?? false)
                {
                    // DataColumn cannot hold Nullable<T>, so the underlying type is used and nulls
                    // are stored as DBNull below.
                    Type columnType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                    // TimeOnly columns are stored as text and filled with the formatted string
                    // from the row loop.
                    if (columnType == typeof(TimeOnly))
                    {
                        columnType = typeof(string);
                    }
                    table.Columns.Add(prop.Name, columnType);
                    columnProps.Add(prop);
                }
                else if (prop.PropertyType.IsEnum)
                {
                    var columnType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                    table.Columns.Add(prop.Name, columnType);
                    columnProps.Add(prop);
                }
            }

            foreach (T item in data)
            {
                // Null items, such as a missing hill in a HillsInfo entry, produce no row.
                if (item == null)
                {
                    continue;
                }
                DataRow row = table.NewRow();

                foreach (var prop in columnProps)
                {
                    Type itemType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                    object value = prop.GetValue(item);
                    if (itemType == typeof(TimeOnly))
                    {
                        // A time of 13:05:07.25 becomes "13:05:07.250", with the invariant culture
                        // keeping the separators fixed.
                        value = (value as TimeOnly?)?.ToString(@"HH\:mm\:ss\.fff", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    row[prop.Name] = value ?? DBNull.Value;
                }
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// Adds an id relation.
        /// </summary>
        /// <param name="set">The set.</param>
        /// <param name="child">The child.</param>
        /// <param name="parent">The parent.</param>
        private void AddIdRelation(DataSet set, string child, string parent)
        {
            // Produces names like "Round_Competitor", which must be unique within the set.
            var name = child + "_" + parent;
            var childTable = set.Tables[child] ?? throw new System.InvalidOperationException();
            var parentTable = set.Tables[parent] ?? throw new System.InvalidOperationException();
            var childColumn = childTable.Columns[parent + "Id"] ?? throw new System.InvalidOperationException();
            var parentColumn = parentTable.Columns["Id"] ?? throw new System.InvalidOperationException();

            // With constraints enabled, the relation also adds a unique constraint on the parent
            // Id and a foreign key on the child column. Nested makes the XML writer place each
            // child row inside its parent row's element.
            var rel = new DataRelation(name, parentColumn, childColumn, true)
            {
                Nested = true
            };

            set.Relations.Add(rel);
        }
    }
}
