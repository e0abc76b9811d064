// Stand-in for the maker's Drarotro.Hesiod.DataModel library (Communication): the typed DataSets exchanged
// with the deployment center, written by hand with string columns; they round-trip through WriteXml/ReadXml.
namespace Drarotro.Hesiod.DataModel.Communication.Base
{
    using System;
    using System.Data;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    /// <summary>Which releases an update search returns: all, recommended only or critical only.</summary>
    public enum AdoptionLevel { All, Recommended, Critical }

    /// <summary>A typed table of string columns whose rows are <typeparamref name="TRow"/>.</summary>
    public abstract class StringTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
    {
        /// <summary>Creates the table <paramref name="name"/> with the given string columns.</summary>
        protected StringTable(string name, params string[] columns)
        {
            TableName = name;
            foreach (string column in columns)
            {
                Columns.Add(column, typeof(string));
            }
        }

        /// <summary>Gets the number of rows.</summary>
        public int Count => Rows.Count;

        /// <summary>Gets the row at <paramref name="index"/>.</summary>
        public TRow this[int index] => (TRow)Rows[index];

        /// <inheritdoc/>
        protected override Type GetRowType() => typeof(TRow);

        /// <inheritdoc/>
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder) =>
            (DataRow)Activator.CreateInstance(typeof(TRow), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new object[] { builder }, null);
    }

    /// <summary>A row whose properties read and write the string column of the same name.</summary>
    public abstract class StringRow : DataRow
    {
        /// <summary>Creates the row.</summary>
        protected StringRow(DataRowBuilder builder) : base(builder) { }

        /// <summary>Gets the column named after the calling property (null when unset).</summary>
        protected string Get([CallerMemberName] string column = null) => this[column] as string;

        /// <summary>Sets the column named after the calling property.</summary>
        protected void Set(string value, [CallerMemberName] string column = null) => this[column] = value;
    }
}

namespace Drarotro.Hesiod.DataModel.Communication.Specific
{
    using System.Data;
    using Drarotro.Hesiod.DataModel.Communication.Base;

    /// <summary>The updates found for a client: releases, their download servers and their dependencies.</summary>
    public class UpdateList : DataSet
    {
        /// <summary>Creates an empty list.</summary>
        public UpdateList()
        {
            DataSetName = nameof(UpdateList);
            Tables.Add(Updates);
            Tables.Add(UpdateServers);
            Tables.Add(UpdateDependencies);
        }

        /// <summary>Gets the releases.</summary>
        public UpdatesDataTable Updates { get; } = new UpdatesDataTable();

        /// <summary>Gets where each release is downloaded from.</summary>
        public UpdateServersDataTable UpdateServers { get; } = new UpdateServersDataTable();

        /// <summary>Gets the products each release depends on.</summary>
        public UpdateDependenciesDataTable UpdateDependencies { get; } = new UpdateDependenciesDataTable();

        /// <summary>The Updates table.</summary>
        public class UpdatesDataTable : StringTable<UpdatesRow>
        {
            public UpdatesDataTable() : base("Updates", "ProductID", "ReleaseID", "Family", "Line", "Application", "FullName", "Major", "Minor", "Revision", "InstallOrder", "UpdateType", "Cancelled", "FileCheckSum", "ReleaseTypeID", "SetupType") { }

            /// <summary>Removes <paramref name="row"/>.</summary>
            public void RemoveUpdatesRow(UpdatesRow row) => Rows.Remove(row);
        }

        /// <summary>A release.</summary>
        public class UpdatesRow : StringRow
        {
            internal UpdatesRow(DataRowBuilder builder) : base(builder) { }

            public string ProductID { get => Get(); set => Set(value); }
            public string ReleaseID { get => Get(); set => Set(value); }
            public string Family { get => Get(); set => Set(value); }
            public string Line { get => Get(); set => Set(value); }
            public string Application { get => Get(); set => Set(value); }
            public string FullName { get => Get(); set => Set(value); }
            public string Major { get => Get(); set => Set(value); }
            public string Minor { get => Get(); set => Set(value); }
            public string Revision { get => Get(); set => Set(value); }
            public string InstallOrder { get => Get(); set => Set(value); }
            public string UpdateType { get => Get(); set => Set(value); }
            public string Cancelled { get => Get(); set => Set(value); }
            public string FileCheckSum { get => Get(); set => Set(value); }
            public string ReleaseTypeID { get => Get(); set => Set(value); }
            public string SetupType { get => Get(); set => Set(value); }
        }

        /// <summary>The UpdateServers table.</summary>
        public class UpdateServersDataTable : StringTable<UpdateServersRow>
        {
            public UpdateServersDataTable() : base("UpdateServers", "ReleaseID", "ServerID", "PackageURL", "PackageNotes") { }
        }

        /// <summary>Where a release's package and notes are downloaded from.</summary>
        public class UpdateServersRow : StringRow
        {
            internal UpdateServersRow(DataRowBuilder builder) : base(builder) { }

            public string ReleaseID { get => Get(); set => Set(value); }
            public string ServerID { get => Get(); set => Set(value); }
            public string PackageURL { get => Get(); set => Set(value); }
            public string PackageNotes { get => Get(); set => Set(value); }
        }

        /// <summary>The UpdateDependencies table.</summary>
        public class UpdateDependenciesDataTable : StringTable<UpdateDependenciesRow>
        {
            public UpdateDependenciesDataTable() : base("UpdateDependencies", "ProductID", "ReleaseID", "DepProductID") { }

            /// <summary>Removes <paramref name="row"/>.</summary>
            public void RemoveUpdateDependenciesRow(UpdateDependenciesRow row) => Rows.Remove(row);
        }

        /// <summary>A release's dependency on another product.</summary>
        public class UpdateDependenciesRow : StringRow
        {
            internal UpdateDependenciesRow(DataRowBuilder builder) : base(builder) { }

            public string ProductID { get => Get(); set => Set(value); }
            public string ReleaseID { get => Get(); set => Set(value); }
            public string DepProductID { get => Get(); set => Set(value); }
        }
    }

    /// <summary>The applications a licence covers, with their installation parameters.</summary>
    public class FamiliesList : DataSet
    {
        /// <summary>Creates an empty list.</summary>
        public FamiliesList()
        {
            DataSetName = nameof(FamiliesList);
            Tables.Add(Applications);
            Tables.Add(ProductParameters);
        }

        /// <summary>Gets the applications.</summary>
        public ApplicationsDataTable Applications { get; } = new ApplicationsDataTable();

        /// <summary>Gets the installation parameters of each family and line.</summary>
        public ProductParametersDataTable ProductParameters { get; } = new ProductParametersDataTable();

        /// <summary>The Applications table.</summary>
        public class ApplicationsDataTable : StringTable<ApplicationsRow>
        {
            public ApplicationsDataTable() : base("Applications", "Family", "Line", "Application", "Name") { }
        }

        /// <summary>An application.</summary>
        public class ApplicationsRow : StringRow
        {
            internal ApplicationsRow(DataRowBuilder builder) : base(builder) { }

            public string Family { get => Get(); set => Set(value); }
            public string Line { get => Get(); set => Set(value); }
            public string Application { get => Get(); set => Set(value); }
            public string Name { get => Get(); set => Set(value); }
        }

        /// <summary>The ProductParameters table.</summary>
        public class ProductParametersDataTable : StringTable<ProductParametersRow>
        {
            public ProductParametersDataTable() : base("ProductParameters", "Family", "Line", "ParameterID", "DefaultValue", "SelectedValue") { }
        }

        /// <summary>An installation parameter.</summary>
        public class ProductParametersRow : StringRow
        {
            internal ProductParametersRow(DataRowBuilder builder) : base(builder) { }

            public string Family { get => Get(); set => Set(value); }
            public string Line { get => Get(); set => Set(value); }
            public string ParameterID { get => Get(); set => Set(value); }
            public string DefaultValue { get => Get(); set => Set(value); }
            public string SelectedValue { get => Get(); set => Set(value); }
        }
    }

    /// <summary>The applications a client has, with their installed versions.</summary>
    public class AppList : DataSet
    {
        /// <summary>Creates an empty list.</summary>
        public AppList()
        {
            DataSetName = nameof(AppList);
            Tables.Add(Applications);
        }

        /// <summary>Gets the applications.</summary>
        public ApplicationsDataTable Applications { get; } = new ApplicationsDataTable();

        /// <summary>The Applications table.</summary>
        public class ApplicationsDataTable : StringTable<ApplicationsRow>
        {
            public ApplicationsDataTable() : base("Applications", "Family", "Application", "Description", "Line", "Major", "Minor", "Revision") { }

            /// <summary>Adds an application with its installed version.</summary>
            public ApplicationsRow AddApplicationsRow(string family, string application, string description, string line, string major, string minor, string revision) =>
                (ApplicationsRow)Rows.Add(family, application, description, line, major, minor, revision);
        }

        /// <summary>An installed application.</summary>
        public class ApplicationsRow : StringRow
        {
            internal ApplicationsRow(DataRowBuilder builder) : base(builder) { }

            public string Family { get => Get(); set => Set(value); }
            public string Application { get => Get(); set => Set(value); }
            public string Description { get => Get(); set => Set(value); }
            public string Line { get => Get(); set => Set(value); }
            public string Major { get => Get(); set => Set(value); }
            public string Minor { get => Get(); set => Set(value); }
            public string Revision { get => Get(); set => Set(value); }
        }
    }
}
