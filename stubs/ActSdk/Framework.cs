// Stand-in for the CRM host's SDK (not the real one): the types and members that the plug-in
// calls, over an in-memory database loaded from a data file (see Act.Framework.Global.ActDatabase).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Act.Framework.Collections;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.CustomEntities;
using Act.Framework.Global;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.SupplementalFiles;
using Act.Framework.Users;
using Act.Shared;
using Act.Shared.Collections;
using Newtonsoft.Json;

namespace Act.Shared
{
    public enum FieldNameType { Display, Alias }
}

namespace Act.Shared.Collections
{
    /// <summary>Sort order of a lookup; the stand-in keeps the stored order.</summary>
    public class SortCriteria { }
}

namespace Act.Framework.Collections
{
    public class EntityList<T> : IEnumerable<T>
    {
        protected readonly List<T> items;
        public EntityList(IEnumerable<T> source) { items = source.ToList(); }
        public int Count { get { return items.Count; } }
        public T this[int index] { get { return items[index]; } }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }
}

namespace Act.Framework.MutableEntities
{
    public class MutableEntityFieldDescriptor
    {
        public string DisplayName { get; set; }
        public string Alias { get; set; }
        /// <summary>Full name of the field's .NET type, e.g. System.String.</summary>
        public string Type { get; set; }
        internal Type FieldType { get { return System.Type.GetType(Type ?? "System.String", true); } }

        public object GetValue(MutableEntity entity) { return entity.Fields[DisplayName, FieldNameType.Display]; }
        public void SetValue(MutableEntity entity, object value) { entity.Fields[DisplayName, FieldNameType.Display] = value; }

        internal object Convert(object value)
        {
            if (value == null || value is DBNull) return null;
            if (value is string && ((string)value).Length == 0 && FieldType != typeof(string)) return null;
            return System.Convert.ChangeType(value, FieldType, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class EntityFields
    {
        private readonly MutableEntity owner;
        internal EntityFields(MutableEntity owner) { this.owner = owner; }

        public object this[string name, FieldNameType type]
        {
            get
            {
                MutableEntityFieldDescriptor d = owner.Find(name, type);
                object value;
                if (owner.Values.TryGetValue(d.DisplayName, out value) && value != null) return value;
                return d.FieldType.IsValueType && d.FieldType != typeof(DateTime) ? Activator.CreateInstance(d.FieldType) : null;
            }
            set
            {
                MutableEntityFieldDescriptor d = owner.Find(name, type);
                owner.Values[d.DisplayName] = d.Convert(value);
            }
        }
    }

    /// <summary>A record with user-defined fields, read and written by display name or alias.</summary>
    public class MutableEntity
    {
        public Guid ID { get; set; }
        [JsonProperty("Fields")]
        internal Dictionary<string, object> Values { get; set; } = new Dictionary<string, object>();
        [JsonIgnore] internal MutableEntityFieldDescriptor[] Descriptors = new MutableEntityFieldDescriptor[0];
        [JsonIgnore] internal ActDatabase Db;

        [JsonIgnore] public EntityFields Fields { get { return new EntityFields(this); } }

        internal MutableEntityFieldDescriptor Find(string name, FieldNameType type)
        {
            MutableEntityFieldDescriptor d = Descriptors.FirstOrDefault(x => string.Equals(type == FieldNameType.Display ? x.DisplayName : x.Alias, name, StringComparison.OrdinalIgnoreCase));
            if (d == null) throw new ArgumentException("No field named " + name);
            return d;
        }

        internal void Attach(ActDatabase db, MutableEntityFieldDescriptor[] descriptors)
        {
            Db = db;
            Descriptors = descriptors;
            foreach (MutableEntityFieldDescriptor d in descriptors.Where(x => Values.ContainsKey(x.DisplayName)))
                Values[d.DisplayName] = d.Convert(Values[d.DisplayName]);
        }

        /// <summary>Records are kept in memory, so a change is stored as soon as it is made.</summary>
        public virtual void Update() { }
    }

    public class MutableEntityManager
    {
        internal readonly ActDatabase Db;
        private readonly MutableEntityFieldDescriptor[] descriptors;
        internal MutableEntityManager(ActDatabase db, MutableEntityFieldDescriptor[] descriptors) { Db = db; this.descriptors = descriptors; }
        public MutableEntityFieldDescriptor[] GetMutableEntityFieldDescriptors() { return descriptors; }
        public MutableEntityFieldDescriptor[] GetFieldDescriptors() { return descriptors; }
    }
}

namespace Act.Framework.Users
{
    public enum Role { Administrator, Manager, Standard, Restricted }

    public class RoleManager
    {
        public Role Role_Administrator { get { return Role.Administrator; } }
        public Role Role_Manager { get { return Role.Manager; } }
        public Role Role_Standard { get { return Role.Standard; } }
    }

    public class User
    {
        public Guid ID { get; set; }
        public string UserLogOn { get; set; }
        public Role Role { get; set; }
        public bool Active { get; set; } = true;
        public Guid ContactID { get; set; }
        [JsonIgnore] internal ActDatabase Db;
        [JsonIgnore] public Contact Contact { get { return Db.Contacts.First(c => c.ID == ContactID); } }
    }

    public class UserManager
    {
        private readonly ActDatabase db;
        internal UserManager(ActDatabase db) { this.db = db; }
        public IEnumerable<User> ActiveUsers { get { return db.Users.Where(u => u.Active); } }
    }
}

namespace Act.Framework.Companies
{
    public class Company
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
    }

    public class CompanyList : EntityList<Company> { public CompanyList(IEnumerable<Company> c) : base(c) { } }

    public class CompanyManager
    {
        private readonly ActDatabase db;
        internal CompanyManager(ActDatabase db) { this.db = db; }
        public CompanyList GetCompaniesByID(SortCriteria[] sort, params Guid[] ids) { return new CompanyList(db.Companies.Where(c => ids.Contains(c.ID))); }
    }
}

namespace Act.Framework.Groups
{
    public class Group
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public List<Guid> ContactIDs { get; set; } = new List<Guid>();
    }

    public class GroupList : EntityList<Group> { public GroupList(IEnumerable<Group> g) : base(g) { } }

    public class GroupManager
    {
        private readonly ActDatabase db;
        internal GroupManager(ActDatabase db) { this.db = db; }
        public GroupList GetGroupsByStaticContact(Contact contact, SortCriteria[] sort) { return new GroupList(db.Groups.Where(g => g.ContactIDs.Contains(contact.ID))); }
    }
}

namespace Act.Framework.Contacts
{
    public class Contact : MutableEntity
    {
        public string FullName { get; set; }
        public string Company { get; set; }
        public Guid CompanyID { get; set; }
        [JsonProperty("Email")] public string ValidEmailAddress { get; set; }
    }

    public class ContactList : EntityList<Contact> { public ContactList(IEnumerable<Contact> c) : base(c) { } }

    public class ContactManager : MutableEntityManager
    {
        private readonly User user;
        internal ContactManager(ActDatabase db, User user) : base(db, db.ContactFields) { this.user = user; }
        public ContactList GetContactsByID(SortCriteria[] sort, params Guid[] ids) { return new ContactList(ids.SelectMany(id => Db.Contacts.Where(c => c.ID == id))); }
        public Contact GetMyRecord() { return user.Contact; }
        public ContactList GetContactAsContactList(Contact contact) { return new ContactList(new[] { contact }); }
    }
}

namespace Act.Framework.CustomEntities
{
    public class CustomEntityList<T> : EntityList<T> { public CustomEntityList(IEnumerable<T> e) : base(e) { } }

    public class CustomEntityDescriptor
    {
        public string Name { get; set; }
        public List<CustomEntityFieldDescriptor> Fields { get; set; } = new List<CustomEntityFieldDescriptor>();
        [JsonIgnore] internal List<CustomSubEntity> Records = new List<CustomSubEntity>();
    }

    public class CustomEntityFieldDescriptor : MutableEntityFieldDescriptor { }

    public class CustomEntityFieldsList : EntityList<object> { public CustomEntityFieldsList(IEnumerable<object> v) : base(v) { } }

    public class CustomSubEntity : MutableEntity
    {
        [JsonIgnore] internal CustomEntityDescriptor Table;
        public List<Guid> ContactIDs { get; set; } = new List<Guid>();
        public List<Guid> OpportunityIDs { get; set; } = new List<Guid>();
        public Guid RecordManagerID { get; set; }
        public CustomEntityFieldsList CustomEntityFields { get { return new CustomEntityFieldsList(Values.Values); } }
        public void SetContacts(ContactList contacts) { ContactIDs = contacts.Select(c => c.ID).ToList(); }
        public void SetOpportunities(OpportunityList opportunities) { OpportunityIDs = opportunities.Select(o => o.ID).ToList(); }
        public void SetRecordManager(User user) { RecordManagerID = user.ID; }
        public override void Update() { if (!Table.Records.Contains(this)) Table.Records.Add(this); }
    }

    public class CustomSubEntityManager<T> where T : CustomSubEntity, new()
    {
        private readonly CustomEntityDescriptor table;
        internal CustomSubEntityManager(CustomEntityDescriptor table) { this.table = table; }
        public CustomEntityFieldDescriptor[] GetCustomEntityFieldDescriptors() { return table.Fields.ToArray(); }
        public CustomEntityList<T> GetCustomEntities(SortCriteria[] sort) { return new CustomEntityList<T>(table.Records.OfType<T>()); }
        public T CreateCustomEntity()
        {
            T entity = new T { ID = Guid.NewGuid(), Table = table };
            entity.Attach(null, table.Fields.ToArray());
            return entity;
        }
    }

    public class CustomEntityManager
    {
        private readonly ActDatabase db;
        internal CustomEntityManager(ActDatabase db) { this.db = db; }
        public CustomEntityDescriptor GetCustomEntityDescriptor(string name) { return db.CustomEntities.First(t => t.Name == name); }
        public CustomSubEntityManager<T> GetSubEntityManager<T>(CustomEntityDescriptor descriptor) where T : CustomSubEntity, new() { return new CustomSubEntityManager<T>(descriptor); }
    }
}

namespace Act.Framework.Opportunities
{
    public class OpportunityProduct : MutableEntity
    {
        public string Name { get; set; }
        public string ItemNumber { get; set; }
        public decimal Quantity { get; set; }
        public decimal Cost { get; set; }
        public decimal Price { get; set; }
        public decimal DiscountPrice { get; set; }
    }

    public class Opportunity : MutableEntity
    {
        public string Name { get; set; }
        public DateTime EstimatedCloseDate { get; set; }
        public List<Guid> ContactIDs { get; set; } = new List<Guid>();
        public List<OpportunityProduct> Products { get; set; } = new List<OpportunityProduct>();

        public ContactList GetContacts(SortCriteria[] sort) { return new ContactList(ContactIDs.SelectMany(id => Db.Contacts.Where(c => c.ID == id))); }
        public CustomEntityList<OpportunityProduct> GetProducts(SortCriteria[] sort = null) { return new CustomEntityList<OpportunityProduct>(Products); }
    }

    public class OpportunityList : EntityList<Opportunity> { public OpportunityList(IEnumerable<Opportunity> o) : base(o) { } }

    public class OpportunityManager : MutableEntityManager
    {
        internal OpportunityManager(ActDatabase db) : base(db, db.OpportunityFields) { }
        public OpportunityList GetOpportunitiesByID(SortCriteria[] sort, params Guid[] ids) { return new OpportunityList(ids.SelectMany(id => Db.Opportunities.Where(o => o.ID == id))); }
        /// <summary>
        /// This stub ignores the filter argument and returns every opportunity linked to the
        /// contact, while the host's SDK applies it.
        /// </summary>
        public OpportunityList GetOpportunitiesByContact(Guid contactID, SortCriteria[] sort, object filter) { return new OpportunityList(Db.Opportunities.Where(o => o.ContactIDs.Contains(contactID))); }
        public OpportunityList GetOpportunityAsOpportunityList(Opportunity opportunity) { return new OpportunityList(new[] { opportunity }); }
    }
}

namespace Act.Framework.SupplementalFiles
{
    public enum AttachmentMate { AttachmentFile, Shortcut }

    public class Attachment
    {
        public string FileName { get; set; }
        /// <summary>Where the database keeps its copy of the attached file.</summary>
        public string StoredPath { get; set; }
    }

    public class SupplementalFileManager
    {
        private readonly ActDatabase db;
        internal SupplementalFileManager(ActDatabase db) { this.db = db; }

        /// <summary>Copies the file into the database's attachment folder, as the host keeps its own copy.</summary>
        public Attachment CreateAttachment(AttachmentMate mate, string filePath, string fileName, bool shortcut)
        {
            string folder = Path.Combine(db.AttachmentFolder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string stored = Path.Combine(folder, Path.GetFileName(fileName));
            File.Copy(filePath, stored, true);
            return new Attachment { FileName = fileName, StoredPath = stored };
        }
    }
}

namespace Act.Framework.Histories
{
    public class HistoryType
    {
        public string Name { get; set; }
    }

    public class History
    {
        public Guid ID { get; set; }
        public HistoryType Type { get; set; }
        public string Regarding { get; set; }
        public string Details { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool Complete { get; set; }
        public Guid CreatorID { get; set; }
        public List<Guid> ContactIDs { get; set; } = new List<Guid>();
        public List<Guid> CompanyIDs { get; set; } = new List<Guid>();
        public List<Guid> GroupIDs { get; set; } = new List<Guid>();
        public List<Guid> OpportunityIDs { get; set; } = new List<Guid>();
        public Attachment Attachment { get; set; }
        public string AttachmentFileName { get { return Attachment == null ? "" : Attachment.FileName; } }
        [JsonIgnore] internal ActDatabase Db;

        /// <summary>Stores the record the first time; later changes are already in memory.</summary>
        public void Update() { if (!Db.Histories.Contains(this)) Db.Histories.Add(this); }
    }

    public class HistoryManager
    {
        private readonly ActDatabase db;
        internal HistoryManager(ActDatabase db) { this.db = db; }

        public HistoryType[] GetHistoryTypes() { return db.HistoryTypes.Select(n => new HistoryType { Name = n }).ToArray(); }

        public HistoryType GetHistoryType(string name)
        {
            string found = db.HistoryTypes.FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            return found == null ? null : new HistoryType { Name = found };
        }

        public History CreateHistory(ContactList contacts, GroupList groups, CompanyList companies, OpportunityList opportunities, Guid functionID, HistoryType type,
            bool complete, DateTime start, DateTime end, string regarding, string details, Attachment attachment, Guid creatorID, Guid ownerID)
        {
            return new History
            {
                ID = Guid.NewGuid(), Db = db, Type = type, Complete = complete, StartTime = start, EndTime = end, Regarding = regarding, Details = details,
                Attachment = attachment, CreatorID = creatorID,
                ContactIDs = contacts.Select(c => c.ID).ToList(), GroupIDs = groups.Select(g => g.ID).ToList(),
                CompanyIDs = companies.Select(c => c.ID).ToList(), OpportunityIDs = opportunities.Select(o => o.ID).ToList()
            };
        }

        public History CreateHistory(Contact contact, Opportunity opportunity, Guid functionID, HistoryType type, bool complete, DateTime start, DateTime end, string regarding, string details)
        {
            return CreateHistory(new ContactList(new[] { contact }), new GroupList(new Group[0]), new CompanyList(new Company[0]), new OpportunityList(new[] { opportunity }),
                functionID, type, complete, start, end, regarding, details, null, Guid.Empty, Guid.Empty);
        }
    }
}

namespace Act.Framework.Global
{
    /// <summary>
    /// The stand-in's database: every record kept in memory, loaded from a JSON data file.
    /// </summary>
    public class ActDatabase
    {
        public string Name { get; set; }
        public MutableEntityFieldDescriptor[] ContactFields { get; set; } = new MutableEntityFieldDescriptor[0];
        public MutableEntityFieldDescriptor[] OpportunityFields { get; set; } = new MutableEntityFieldDescriptor[0];
        public MutableEntityFieldDescriptor[] ProductFields { get; set; } = new MutableEntityFieldDescriptor[0];
        public List<string> HistoryTypes { get; set; } = new List<string>();
        public List<User> Users { get; set; } = new List<User>();
        public List<Company> Companies { get; set; } = new List<Company>();
        public List<Group> Groups { get; set; } = new List<Group>();
        public List<Contact> Contacts { get; set; } = new List<Contact>();
        public List<Opportunity> Opportunities { get; set; } = new List<Opportunity>();
        public List<CustomEntityDescriptor> CustomEntities { get; set; } = new List<CustomEntityDescriptor>();
        public List<History> Histories { get; set; } = new List<History>();
        [JsonIgnore] public string AttachmentFolder { get; set; }

        public static ActDatabase Load(string dataFile)
        {
            ActDatabase db = JsonConvert.DeserializeObject<ActDatabase>(File.ReadAllText(dataFile));
            db.AttachmentFolder = Path.Combine(Path.GetTempPath(), "ActAttachments", db.Name);
            db.Users.ForEach(u => u.Db = db);
            db.Histories.ForEach(h => h.Db = db);
            db.Contacts.ForEach(c => c.Attach(db, db.ContactFields));
            foreach (Opportunity o in db.Opportunities)
            {
                o.Attach(db, db.OpportunityFields);
                o.Products.ForEach(p => p.Attach(db, db.ProductFields));
            }
            return db;
        }
    }
}

namespace Act.Framework
{
    /// <summary>One signed-in user's view of a database.</summary>
    public class ActFramework
    {
        public ActFramework(ActDatabase database, string userLogOn)
        {
            Database = database;
            CurrentUser = database.Users.First(u => u.Active && string.Equals(u.UserLogOn, userLogOn, StringComparison.OrdinalIgnoreCase));
        }

        public ActDatabase Database { get; private set; }
        public User CurrentUser { get; private set; }
        public string CurrentDatabase { get { return Database.Name; } }
        public RoleManager Roles { get { return new RoleManager(); } }
        public UserManager Users { get { return new UserManager(Database); } }
        public ContactManager Contacts { get { return new ContactManager(Database, CurrentUser); } }
        public CompanyManager Companies { get { return new CompanyManager(Database); } }
        public GroupManager Groups { get { return new GroupManager(Database); } }
        public OpportunityManager Opportunities { get { return new OpportunityManager(Database); } }
        public HistoryManager Histories { get { return new HistoryManager(Database); } }
        public MutableEntityManager Products { get { return new MutableEntityManager(Database, Database.ProductFields); } }
        public CustomEntityManager CustomEntities { get { return new CustomEntityManager(Database); } }
        public SupplementalFileManager SupplementalFileManager { get { return new SupplementalFileManager(Database); } }
    }
}
