/*
 * Runs the provider's Entity Framework services against a live server. xUnit makes a new instance
 * for each test, so each test gets tables efitems and eftags that the constructor creates fresh
 * and Dispose drops. Each test also gets an ObjectContext built from the Model.csdl, .ssdl and
 * .msl files in the test assembly's folder. The tests cover LINQ and Entity SQL queries,
 * SaveChanges with server-generated values, the store schema sets of the provider manifest, and
 * the SQL text the provider generates.
 */
using System;
using System.Data.Common;
using System.Data.EntityClient;
using System.Data.Mapping;
using System.Data.Metadata.Edm;
using System.Data.Objects;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Sybase.Data.AseClient.Tests
{
    /// <summary>The entity type of Model.csdl (table efitems).</summary>
    public class Item
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
        public decimal? Amount { get; set; }
    }

    /// <summary>The entity type over table eftags, whose key the server generates and whose len it computes.</summary>
    public class Tag
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int? Length { get; set; }
    }

    /// <summary>Runs the model in Model.csdl/.ssdl/.msl through EntityConnection and ObjectContext with the provider's Entity Framework services.</summary>
    public class EntityTests : IDisposable
    {
        private static readonly string Folder = Path.GetDirectoryName(typeof(EntityTests).Assembly.Location);
        /// <summary>
        /// Loaded once for the class. The resource resolver uses it, and
        /// StoreSchemaSetsMapTheCatalog also reads the conceptual schema definition from it.
        /// </summary>
        private static readonly Assembly Schemas = Assembly.LoadFrom(Path.Combine(Folder, "EntityFramework.dll"));

        private readonly AseConnection _connection = new AseConnection(ProviderTests.ConnectionString);
        private readonly ObjectContext _context;

        /// <summary>
        /// A static constructor runs once, so the handler is registered once per AppDomain. It
        /// returns null for any resource name outside System.Data.Resources.
        /// </summary>
        static EntityTests()
        {
            // Mono's System.Data.Entity lacks the XML schemas it checks models against; EntityFramework.dll carries them under the same names.
            AppDomain.CurrentDomain.ResourceResolve += (sender, e) => e.Name.StartsWith("System.Data.Resources.") ? Schemas : null;
        }

        public EntityTests()
        {
            // Opened first because every Execute call below runs on this same connection.
            _connection.Open();
            Execute("drop table if exists efitems, eftags");
            // With auto_increment = 7 the first generated id is 7, and len is always
            // char_length(name). SaveChangesInsertsUpdatesAndDeletes checks both values.
            Execute("create table eftags (id int auto_increment primary key, name varchar(20) null, len int as (char_length(name)) virtual) auto_increment = 7");
            Execute("create table efitems (id int not null primary key, name varchar(40) null, category varchar(20) null, amount decimal(10,2) null)");
            // Amounts above 5 are desk 120.00, chair 45.00 and ink 7.25. The query assertions
            // below are traced from these four rows.
            Execute("insert into efitems values (1, 'pen', 'office', 2.50), (2, 'desk', 'furniture', 120.00), (3, 'ink', 'office', 7.25), (4, 'chair', 'furniture', 45.00)");
            // Gives the three metadata paths joined by '|'.
            string metadata = string.Join("|", new[] { "csdl", "ssdl", "msl" }.Select(x => Path.Combine(Folder, "Model." + x)));
            // The store connection string is quoted so that its own semicolons stay inside the
            // provider connection string value.
            _context = new ObjectContext(new EntityConnection("metadata=" + metadata + ";provider=Sybase.Data.AseClient;provider connection string=\""
                + ProviderTests.ConnectionString + "\"")) { DefaultContainerName = "Entities" };
        }

        public void Dispose()
        {
            _context.Dispose();
            // The drop uses _connection, which stays open until the next line.
            Execute("drop table if exists efitems, eftags");
            _connection.Close();
        }

        private object Execute(string sql)
        {
            using (AseCommand command = new AseCommand(sql, _connection))
                return command.ExecuteScalar();
        }

        [Fact]
        public void QueriesFilterOrderGroupJoinAndSetOperations()
        {
            decimal minimum = 5m;
            ObjectSet<Item> items = _context.CreateObjectSet<Item>();
            // Items with Amount > 5 are desk, ink and chair; ordered by name they give chair,
            // desk, ink.
            Assert.Equal(new[] { "chair", "desk", "ink" }, items.Where(i => i.Amount > minimum).OrderBy(i => i.Name).Select(i => i.Name).ToArray());
            var groups = items.GroupBy(i => i.Category).Select(g => new { g.Key, Count = g.Count(), Total = g.Sum(i => i.Amount) }).OrderBy(g => g.Key).ToArray();
            // furniture is 120.00 + 45.00 = 165.00 and office is 2.50 + 7.25 = 9.75, each over 2
            // items.
            Assert.Equal("furniture 2 165.00, office 2 9.75", string.Join(", ", groups.Select(g => g.Key + " " + g.Count + " " + g.Total.Value.ToString("0.00"))));
            ObjectQuery<System.Data.Common.DbDataRecord> pairs = _context.CreateQuery<System.Data.Common.DbDataRecord>(
                "SELECT a.Name AS First, b.Name AS Second FROM Entities.Items AS a JOIN Entities.Items AS b ON a.Category = b.Category WHERE a.Id < b.Id ORDER BY a.Name");
            IQueryable<string> office = items.Where(i => i.Category == "office").Select(i => i.Name);
            // Concat keeps duplicates, so {desk, ink, chair} plus office {pen, ink} gives ink
            // twice. The sort runs on the client.
            Assert.Equal("chair desk ink ink pen", string.Join(" ", items.Where(i => i.Amount > minimum).Select(i => i.Name).Concat(office).AsEnumerable().OrderBy(n => n)));
            // office {pen, ink} intersected with {desk, ink, chair} leaves ink, and removing pen
            // (Id 1) keeps ink.
            Assert.Equal("ink", string.Join(" ", office.Intersect(items.Where(i => i.Amount > minimum).Select(i => i.Name)).Except(items.Where(i => i.Id == 1).Select(i => i.Name))));
            // Amount * 2 > 50 matches desk (240) and chair (90), both with even ids. Ordering by
            // -Id puts chair (4) before desk (2), and Substring(1, 2) gives "ha" and "es".
            Assert.Equal(new[] { "ha", "es" }, items.Where(i => i.Amount * 2 > 50m && i.Id % 2 == 0).OrderBy(i => -i.Id).Select(i => i.Name.Substring(1, 2)).ToArray());
            Assert.Equal("desk-chair pen-ink", string.Join(" ", pairs.AsEnumerable().Select(r => r.GetString(0) + "-" + r.GetString(1))));
        }

        [Fact]
        public void SaveChangesInsertsUpdatesAndDeletes()
        {
            ObjectSet<Item> items = _context.CreateObjectSet<Item>();
            items.AddObject(new Item { Id = 5, Name = "lamp", Category = "furniture", Amount = 30m });
            Item[] old = items.Where(i => i.Id < 3).OrderBy(i => i.Id).ToArray();
            old[0].Amount = 3m;
            items.DeleteObject(old[1]);
            // Three entries are saved: the lamp insert, the pen amount update and the desk delete.
            // old[0] is Id 1 and old[1] is Id 2.
            Assert.Equal(3, _context.SaveChanges());
            Assert.Equal("1 3.00 | 3 7.25 | 4 45.00 | 5 30.00", string.Join(" | ", _context.CreateObjectSet<Item>().OrderBy(i => i.Id)
                .Select(i => new { i.Id, i.Amount }).AsEnumerable().Select(i => i.Id + " " + i.Amount.Value.ToString("0.00"))));
            // The key the server generates and the value it computes are read back, on insert and on update.
            Tag tag = new Tag { Name = "new" };
            _context.CreateObjectSet<Tag>().AddObject(tag);
            _context.SaveChanges();
            // 7 is the first auto_increment value and 3 is char_length("new"), both read back
            // after the insert.
            Assert.Equal("7 3", tag.Id + " " + tag.Length);
            tag.Name = "renamed";
            _context.SaveChanges();
            // After the update the computed len becomes char_length("renamed") = 7.
            Assert.Equal(7, tag.Length);
        }

        [Fact]
        public void StoreSchemaSetsMapTheCatalog()
        {
            DbProviderServices services = DbProviderServices.GetProviderServices(_connection);
            DbProviderManifest manifest = services.GetProviderManifest("15.");
            MetadataWorkspace workspace = new MetadataWorkspace();
            // The conceptual schema that the store schema mapping expects comes from the resource
            // in EntityFramework.dll.
            workspace.RegisterItemCollection(new EdmItemCollection(new[] { System.Xml.XmlReader.Create(Schemas.GetManifestResourceStream("System.Data.Resources.DbProviderServices.ConceptualSchemaDefinition.csdl")) }));
            StoreItemCollection store = new StoreItemCollection(new[] { manifest.GetInformation(DbProviderManifest.StoreSchemaDefinition) });
            workspace.RegisterItemCollection(store);
            // The mapping links the conceptual collection registered above to the store collection
            // built from the manifest.
            workspace.RegisterItemCollection(new StorageMappingItemCollection((EdmItemCollection)workspace.GetItemCollection(DataSpace.CSpace), store,
                new[] { manifest.GetInformation(DbProviderManifest.StoreSchemaMapping) }));
            using (EntityConnection connection = new EntityConnection(workspace, new AseConnection(ProviderTests.ConnectionString)))
            {
                connection.Open();
                EntityCommand command = new EntityCommand("SELECT c.Parent.Name, c.Name, c.Ordinal FROM SchemaInformation.TableColumns AS c WHERE c.Parent.Name = 'efitems' ORDER BY c.Ordinal", connection);
                // With SequentialAccess, columns must be read in increasing order, and the loop
                // reads 0, 1, 2.
                using (DbDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.SequentialAccess))
                {
                    string columns = "";
                    while (reader.Read()) columns += reader.GetString(0) + "." + reader.GetString(1) + " " + reader.GetValue(2) + "; ";
                    // The ordinals follow the column order of the create table statement for
                    // efitems.
                    Assert.Equal("efitems.id 1; efitems.name 2; efitems.category 3; efitems.amount 4; ", columns);
                }
            }
        }

        [Fact]
        public void GeneratesTopLikeEscapeAndConvert()
        {
            ObjectSet<Item> items = _context.CreateObjectSet<Item>();
            // "50%" holds a literal %, so the provider must escape it in the LIKE pattern, and
            // Take(2) becomes TOP 2.
            string sql = ((ObjectQuery)items.Where(i => i.Name.StartsWith("50%")).OrderBy(i => i.Id).Take(2)).ToTraceString();
            Assert.Contains("SELECT TOP 2 ", sql);
            // ~% matches the literal percent, and the trailing % is the StartsWith wildcard.
            Assert.Contains("LIKE '50~%%' ESCAPE '~'", sql);
            // The cast of the int key to String is expected as convert to nvarchar(4000).
            Assert.Contains("convert(nvarchar(4000), Extent1.id)", _context.CreateQuery<string>("SELECT VALUE CAST(i.Id AS System.String) FROM Entities.Items AS i").ToTraceString());
        }
    }
}
