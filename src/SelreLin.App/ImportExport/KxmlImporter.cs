using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using SelreLin.Core.Data;
using SelreLin.App.Business;
using SelreLin.App.Data.Entities;

namespace SelreLin.App.ImportExport
{
    /// <summary>
    /// Loads a KXML file to the database
    /// </summary>
    public class KxmlImporter
    {
        /// <summary>
        /// Maps each file table name to a map from that file's Id values to the entity created or
        /// matched for it. For object tables, the Id maps to the Name text instead.
        /// </summary>
        private Dictionary<string, Dictionary<object, object>> _idEntityMaps = new();
        private Dictionary<string, string> _entityTypeNameMap = new();


        private DataSet _dataSet;

        /// <summary>
        /// Loads a KXML file
        /// </summary>
        /// <param name="path">The path.</param>
        public int? Load(string path)
        {
            // The maps are reset on each load, so Ids from an earlier file cannot resolve
            // references in this one.
            _idEntityMaps = new Dictionary<string, Dictionary<object, object>>();
            _entityTypeNameMap = new Dictionary<string, string>();

            // Create entity name mapping
            foreach (Type type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(s => s.GetTypes()).Where(p => typeof(EntityBase).IsAssignableFrom(p)).Where(x => !x.Name.EndsWith("Proxy")))
            {
                _entityTypeNameMap[type.Name] = type.Name;
            }
            // The file's table names RoundInfo and ClassRoundInfo correspond to the Round and
            // ClassRound properties. For example, a "RoundInfoId" column sets the Round property.
            _entityTypeNameMap["RoundInfo"] = nameof(Round);
            _entityTypeNameMap["ClassRoundInfo"] = nameof(ClassRound);


            _dataSet = new DataSet();
            // InferSchema reads every column as text, which is why values are later read as
            // strings and parsed by type.
            _dataSet.ReadXml(path, XmlReadMode.InferSchema);

            int? competitionId;
            using EntityLayer entityLayer = new(false);
            using (new AutoContext(entityLayer, false))
            {
                // Object tables must be mapped to convert Id fields with id mapping
                ConvertObjectTable("Club", "Name");
                ConvertObjectTable("District", "Name");
                ConvertObjectTable("Team", "Name");

                // Hills, courses and data competitors come first because competition rows refer to
                // their Ids. An existing hill with the same name is reused, and only the listed
                // properties are filled, and only where they are currently empty.
                ConvertTable(entityLayer.Context.Hills, null, (a, b) => a.Name == b.Name, nameof(Hill.HillSize),
                    nameof(Hill.HillRecord), nameof(Hill.GateFactor), nameof(Hill.JuryDistance), nameof(Hill.HeadFactor), nameof(Hill.TailFactor), nameof(Hill.Gates));
                ConvertTable(entityLayer.Context.Courses, null, (a, b) => a.Name == b.Name && a.Distance == b.Distance,
                    nameof(Course.HeightDiff), nameof(Course.MaximumClimb), nameof(Course.TotalClimb));

                // Competitors match on first and last name only, so two people with the same name
                // merge into one record.
                ConvertTable(entityLayer.Context.DataCompetitors, null, (a, b) => a.Firstname == b.Firstname && a.Lastname == b.Lastname,
                    "ClubId", "TeamId", "DistrictId", nameof(DataCompetitor.Club), nameof(DataCompetitor.Team), nameof(DataCompetitor.District), nameof(DataCompetitor.Nation),
                    nameof(DataCompetitor.Birthdate), nameof(DataCompetitor.Seed), nameof(DataCompetitor.CombinedTag), nameof(DataCompetitor.FISCode),
                    nameof(DataCompetitor.FisFirstname), nameof(DataCompetitor.FisLastname), nameof(DataCompetitor.MeasHeight), nameof(DataCompetitor.MeasCrotch),
                    nameof(DataCompetitor.MeasArm), nameof(DataCompetitor.MeasNeck), nameof(DataCompetitor.MeasFoot), nameof(DataCompetitor.MeasSkis), nameof(DataCompetitor.MeasTime), nameof(DataCompetitor.MeasComment), nameof(DataCompetitor.MeasuredBy));

                // Import the competition data only if there is a competition present in the file
                competitionId = ConvertTable(entityLayer.Context.Competitions)?.MinBy(x => x.StartTime)?.Id;
                if (competitionId > 0)
                {
                    // Tables run parents first. SetEntityValue throws when a referenced table has
                    // not been converted yet or lacks the referenced Id.
                    ConvertTable(entityLayer.Context.HillsInfo);
                    ConvertTable(entityLayer.Context.MasterClasses);
                    ConvertTable(entityLayer.Context.Classes);
                    ConvertTable(entityLayer.Context.LapsInfo);
                    ConvertTable(entityLayer.Context.Rounds, "RoundInfo");
                    ConvertTable(entityLayer.Context.ClassRounds, "ClassRoundInfo");
                    ConvertTable(entityLayer.Context.TeamClasses);
                    ConvertTable(entityLayer.Context.JumpingTeams);
                    ConvertTable(entityLayer.Context.Competitors);
                    ConvertTable(entityLayer.Context.Jumps,"Round");
                    ConvertTable(entityLayer.Context.Laps);
                    ConvertTable(entityLayer.Context.MissingBibs);
                }
            }
            // Nothing is written to the database until this single SaveChanges. An exception
            // earlier in Load saves none of the file.
            entityLayer.SaveChanges();

            return competitionId;
        }

        /// <summary>
        /// Converts an object table
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="columnName">Name of the column.</param>
        private void ConvertObjectTable(string tableName, string columnName)
        {
            // A missing object table is skipped without error, and its Ids cannot be resolved
            // later.
            if (!_dataSet.Tables.Contains(tableName))
            {
                return;
            }

            var entityRows = _dataSet.Tables[tableName]?.Rows ?? throw new System.InvalidOperationException();
            foreach (DataRow row in entityRows)
            {
                if (!_idEntityMaps.ContainsKey(tableName))
                {
                    _idEntityMaps.Add(tableName, new Dictionary<object, object>());
                }

                // Dictionary.Add throws on a repeated Id within one table.
                _idEntityMaps[tableName].Add(row["Id"], row[columnName]);
            }
        }

        /// <summary>
        /// Converts an entry table
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="equivalentFunc">The equivalent func.</param>
        private IEnumerable<T> ConvertTable<T>(Microsoft.EntityFrameworkCore.DbSet<T> collection, string tableName = null, Func<T, T, bool> equivalentFunc = null, params string[] overwriteIfNullProperties) where T : EntityBase, new()
        {
            tableName ??= typeof(T).Name;

            if (!_dataSet.Tables.Contains(tableName))
            {
                // Null, unlike an empty list, tells the caller that the table was absent.
                return null;
            }

            if (!_idEntityMaps.ContainsKey(tableName))
            {
                // The map exists even for an empty table, so references into it fail with "not
                // remapped" rather than "not added".
                _idEntityMaps.Add(tableName, new Dictionary<object, object>());
            }

            return AddItems(tableName, collection, equivalentFunc, overwriteIfNullProperties);
        }

        /// <summary>
        /// Adds the items from the table to the collection
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="tableName">Name of the table.</param>
        private IEnumerable<T> AddItems<T>(string tableName, Microsoft.EntityFrameworkCore.DbSet<T> collection, Func<T, T, bool> equivalentFunc, string[] overwriteIfNullProperties) where T : EntityBase, new()
        {
            var rows = _dataSet.Tables[tableName]?.Rows ?? throw new System.InvalidOperationException();

            var itemsToAdd = new List<T>();

            foreach (DataRow row in rows)
            {
                var item = new T();
                // Values are set before matching so that equivalentFunc compares the row's own
                // values.
                SetValues(row, item);

                T obj = null;
                if (equivalentFunc != null)
                {
                    // The query reads the database and compares in memory. Rows earlier in the
                    // same file are never matched, because they are added only after the loop.
                    obj = collection.AsEnumerable().FirstOrDefault(x => equivalentFunc(item, x));
                }

                if (obj == null)
                {
                    // Both new and matched entities are registered under the file's Id, so later
                    // rows referencing that Id resolve to them.
                    _idEntityMaps[tableName].Add(row["Id"], item);
                    itemsToAdd.Add(item);
                }
                else
                {
                    _idEntityMaps[tableName].Add(row["Id"], obj);

                    // A matched entity keeps its stored values. Only the listed properties are
                    // set, and only where they are currently null or empty.
                    foreach (string propertyName in overwriteIfNullProperties)
                    {
                        // Overwrite specified property of duplicate entity
                        SetValue(row, obj, propertyName, true);
                    }
                }
            }

            collection.AddRange(itemsToAdd);
            // Only new entities are returned, not matched ones.
            return itemsToAdd;
        }

        /// <summary>
        /// Sets the values.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="obj">The object.</param>
        private void SetValues(DataRow row, object obj)
        {
            foreach (DataColumn column in row.Table.Columns)
            {
                if (column.ColumnName == "Id") // Hard-coded since ALL datatables have an ID column
                {
                    continue;
                }
                // Hidden columns, such as the keys that DataSet adds to link nested elements, are
                // not entity properties.
                if (column.ColumnMapping == MappingType.Hidden)
                {
                    continue;
                }

                SetValue(row, obj, column.ColumnName, false);
            }
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="obj">The object.</param>
        /// <param name="sourceProperty">The source property.</param>
        /// <param name="overwriteNullOnly">If true only sets the property if the object value is null</param>
        private void SetValue(DataRow row, object obj, string sourceProperty, bool overwriteNullOnly)
        {
            // Any column name ending in "Id" is treated as a reference. SetEntityValue is called
            // outside the try block below, so its exceptions abort the import.
            if (sourceProperty.EndsWith("Id"))
            {
                SetEntityValue(row, obj, sourceProperty, overwriteNullOnly);
                return;
            }
            string destinationProperty = sourceProperty;

            // These columns are never copied onto the entity.
            if (sourceProperty is "DNS" or "DNF" or "DSQ" or "NPS" or "EcOK" or "EcAdvice" or "EcWarning"
                or "CombinedDNS" or "CombinedDNF" or "CombinedDSQ")
            {
                return;
            }

            // The file stores a Female flag, while the entity has Gender. True becomes Female;
            // false, a missing value or unparsable text becomes Male.
            if (sourceProperty is "Female")
            {
                destinationProperty = nameof(DataCompetitor.Gender);
            }

            PropertyInfo prop = obj.GetType().GetProperty(destinationProperty);
            if (prop == null)
            {
                return; // Property does not exist in object
            }

            try
            {
                // When overwriting only empty values, a property that already holds a value, or
                // one that does not exist, is left unchanged.
                if (overwriteNullOnly && !ValueIsNull(obj, destinationProperty))
                {
                    return;
                }

                if (!row.Table.Columns.Contains(sourceProperty))
                {
                    return;
                }

                Type valueType = prop.PropertyType;
                if (sourceProperty is "Female")
                {
                    valueType = typeof(bool);
                }

                // KPoint is parsed as a decimal and then truncated. For example, "120.5" becomes
                // 120, and null stays null.
                if (sourceProperty is "KPoint")
                {
                    valueType = typeof(decimal);
                }

                // HillSize parses as a nullable decimal, and a missing value becomes 0. For
                // example, "134.0" becomes 134.
                if (sourceProperty is "HillSize")
                {
                    valueType = typeof(decimal?);
                }

                // A non-text cell gives null here, which leaves the property null or default.
                var valueString = row[sourceProperty] as string;
                object value = GetValueFromString(valueString, valueType);

                if (sourceProperty is "Female")
                {
                    value = (value as bool?) == true ? Gender.Female : Gender.Male;
                }
                if (sourceProperty is "KPoint")
                {
                    value = (int?)(value as decimal?);
                }
                if (sourceProperty is "HillSize")
                {
                    value = (int)(value as decimal?).GetValueOrDefault();
                }

                // Conversion or assignment errors are logged at Verbose level only. The property
                // keeps its previous value and the import continues.
                prop.SetValue(obj, value);
            }
            catch (Exception e)
            {
                Serilog.Log.Verbose(e, "Kxml set value");
            }
        }

        /// <summary>
        /// Sets an entity relationship.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="obj">The OBJ.</param>
        /// <param name="idPropertyName">Name of the id property.</param>
        /// <param name="overwriteNullOnly">If true only sets the property if the object value is null</param>
        /// <exception cref="System.Exception">
        /// Entity ' + sourceProperty + ' has not been added to id maps
        /// or
        /// Id ' + expectedId + ' has not been remapped to a new id
        /// </exception>
        private void SetEntityValue(DataRow row, object obj, string idPropertyName, bool overwriteNullOnly)
        {
            // The "Id" suffix is stripped, so "ClassId" becomes "Class". "Class2Id" is resolved
            // through the Class map but set on the Class2 property.
            string fromPropertyName = idPropertyName.Remove(idPropertyName.Length - 2);
            string destinationTypeName = fromPropertyName;
            if (fromPropertyName is "Class2")
            {
                destinationTypeName = nameof(Class);
            }

            if (!row.Table.Columns.Contains(idPropertyName))
            {
                return;
            }

            object expectedId = row[idPropertyName];
            // An empty or "0" key means there is no reference, and the property is left unset.
            if (string.IsNullOrEmpty(expectedId as string) || (expectedId as string) == "0") // Foreign key is either null or 0 (like for optional sing-interval competitor)
            {
                return;
            }

            if (!_idEntityMaps.ContainsKey(destinationTypeName))
            {
                // Entity has not been imported from textfile or added to entity map
                throw new System.Exception("Entity '" + destinationTypeName + "' has not been added to id maps");
            }

            Dictionary<object, object> idMap = _idEntityMaps[destinationTypeName];

            if (!idMap.ContainsKey(expectedId))
            {
                throw new System.Exception($"Id '{expectedId}' has not been remapped to a new id");
            }

            var destinationPropertyName = fromPropertyName;
            if (fromPropertyName is not "Class2")
            {
                // Only Club, District and Team respect overwriteNullOnly. Other references are
                // replaced even on a matched entity.
                if (fromPropertyName is nameof(DataCompetitor.Club) or nameof(DataCompetitor.District) or nameof(DataCompetitor.Team))
                {
                    if (overwriteNullOnly && !ValueIsNull(obj, fromPropertyName))
                    {
                        return;
                    }
                }
                else
                {
                    // A prefix that is a file table but not in the type map throws
                    // KeyNotFoundException.
                    destinationPropertyName = _entityTypeNameMap[destinationTypeName]; // Map a competitor's class to its correct class
                }
            }

            PropertyInfo prop = obj.GetType().GetProperty(destinationPropertyName);
            if (prop != null)
            {
                // The value assigned is the mapped entity, or the name text for object tables.
                prop.SetValue(obj, idMap[expectedId]);
            }
        }

        /// <summary>
        /// Determines whether the value of the specified property on the object is null
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        private bool ValueIsNull(object obj, string propertyName)
        {
            var prop = obj.GetType().GetProperty(propertyName);

            if (prop == null)
            {
                return false; // Does not exist
            }

            object value = prop.GetValue(obj);

            // An empty string counts as null, so it can be overwritten.
            if (value is string { Length: 0 })
            {
                value = null; // Also count empty strings as null
            }

            return value == null;
        }

        /// <summary>
        /// Gets the object value from the specified string based on the specified type.
        /// </summary>
        /// <param name="valueString">The value string.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        private object GetValueFromString(string valueString, Type type)
        {
            if (valueString == null)
            {
                return null;
            }

            if (type == typeof(byte[]))
            {
                // DataSet writes byte arrays as Base64, and invalid Base64 throws here.
                return Convert.FromBase64String(valueString);
            }

            if (type == typeof(TimeOnly) || type == typeof(TimeOnly?))
            {
                // Unparsable time text yields null instead of throwing.
                if (TimeOnly.TryParse(valueString, System.Globalization.CultureInfo.InvariantCulture, out var result))
                {
                    return result;
                }
                else
                {
                    return null;
                }
            }
            // Invalid text throws, and SetValue catches and logs the exception.
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(valueString);
        }
    }
}
