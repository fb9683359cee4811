/*
 * Tests the data components through the shared scene and action helpers: a database of named sets
 * holding named tables of rows, a string table, a server table and player prefs. Rows are written
 * and read as semicolon-joined strings of six fields each, the fifth acting as key and the sixth
 * as value, and the assertions compare those joined strings. Db and Read address the database
 * named DB, so most tests create a database under that name first. Several tests chain blocks in
 * one Run, and later blocks see earlier writes.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Voyager.Tests
{
    // Data components: table rows, data sets, the database, string tables, server tables and player prefs.
    public class DataTests : SceneTest
    {
        /// <summary>
        /// Builds a VODataBase from the given set JSON strings inside the scene callback and
        /// returns it so that tests can reach its Set list directly.
        /// </summary>
        static VODataBase DataBase(string name, params string[] sets)
        {
            VODataBase db = null;
            Host.BuildScene(() => db = Add<VODataBase>(new GameObject(name), "{\"set\":[" + string.Join(",", sets) + "]}"));
            return db;
        }

        static string Db(string parameter) => Server("VODataBase", "DB", parameter);
        static string Read(string parameter) => Get(ObjectType.VODataBase, "DB", parameter);

        [Fact]
        public void D1_RowsAreAddedSetReadAndDeleted()
        {
            DataBase("DB", Set("main", Table("people")));

            // The second Bob add is dropped because a name row already exists, and the read below
            // holds only Ann and the age row that pasterow appended.
            Run(Block("AddElement", Db("set[main],table[people],row"), Server(parameter: "a;u;c;i;name;Ann")),
                Block("Activate", Db("set[main],table[people],pasterow"), Server(parameter: "a;u;c;i;age;30")),
                Block("AddElement", Db("set[main],table[people],row"), Server(parameter: "a;u;c;i;name;Bob")));
            Assert.Equal("a;u;c;i;name;Ann;a;u;c;i;age;30", Read("set[main],table[people],row"));

            // With overwrite, Bob replaces Ann. infval[;;;;name] matches only the fifth field and
            // returns that row's sixth field.
            Run(Block("AddElement", Db("set[main],table[people],row,overwrite"), Server(parameter: "a;u;c;i;name;Bob")));
            Assert.Equal("Bob", Read("set[main],table[people],infval[;;;;name]"));

            // The reads that follow show row[0] is now the age row: setting its value to 31 and
            // then removing every age row leaves name;Bob alone. The overwrite therefore left
            // Bob's row after age.
            Run(Block("SetParameter", Db("set[main],table[people],row[0],infval"), Server(parameter: "31")));
            Assert.Equal("31", Read("set[main],table[people],row[0],infval"));

            Run(Block("RemoveElement", Db("set[main],table[people],row[;;;;age]")));
            Assert.Equal("a;u;c;i;name;Bob", Read("set[main],table[people],row"));

            // The new age;40 row becomes row 1, and setting its fifth field (infid) to name with
            // overwrite replaces the old name;Bob row. That leaves name;40.
            Run(Block("AddElement", Db("set[main],table[people],row"), Server(parameter: "a;u;c;i;age;40")),
                Block("SetParameter", Db("set[main],table[people],row[1],infid,overwrite"), Server(parameter: "name")));
            Assert.Equal("a;u;c;i;name;40", Read("set[main],table[people],row"));
        }

        [Fact]
        public void D1_RowsAreFoundByKeyThroughTheSourceServerAndNoKeyFindsNone()
        {
            DataBase("DB", Set("main", Table("t0", "a;u;c;i;k;v"), Table("t1", "a;u;c;i;name;Ann")));
            ServerBlock server(string parameter) => SourceServer(ObjectType.VODataBase, "DB", parameter);

            // The row selector is a full five-field key. Searching the whole set finds Ann in t1
            // even though t0 comes first, and a set with no row selector finds nothing.
            Assert.True(server("set[main],row[a;u;c;i;name]").GetRow(null, out var row));
            Assert.Equal("Ann", row.infVal);
            Assert.False(server("set[main]").GetRow(null, out _));
        }

        /// <summary>
        /// With no mask the first four fields also count, so Bob's b;v;d;j;name row differs from
        /// Ann's and both are kept. With mask ;;;;x only the fifth field matters: name already
        /// exists, so Bob is dropped, or replaces Ann when overwrite is given.
        /// </summary>
        [Theory]
        [InlineData("", "a;u;c;i;name;Ann;b;v;d;j;name;Bob;b;v;d;j;age;30")]
        [InlineData(",mask[;;;;x]", "a;u;c;i;name;Ann;b;v;d;j;age;30")]
        [InlineData(",mask[;;;;x],overwrite", "b;v;d;j;name;Bob;b;v;d;j;age;30")]
        public void D1_PasteAllRowsMergesByTheMaskedKey(string options, string expected)
        {
            DataBase("DB", Set("main", Table("people", "a;u;c;i;name;Ann"), Table("other", "b;v;d;j;name;Bob", "b;v;d;j;age;30")));

            Run(Block("Activate", Db("set[main],table[people],pasteallrows" + options), Db("set[main],table[other]")));

            Assert.Equal(expected, Read("set[main],table[people],row"));
        }

        [Fact]
        public void D2_TablesAreAddedRelayedNamedAndRemoved()
        {
            var db = DataBase("DB", Set("main", Table("first")));

            // Adding scores to the table list gives two tables, and scores sits at index 1.
            Run(Block("AddElement", Db("set[main],table"), Server(parameter: "scores")));
            Assert.Equal("2", Read("set[main],table,count"));
            Assert.Equal("first;scores", Read("set[main],table"));
            Assert.Equal("1", Read("set[main],table[scores],index"));

            // table[1] and table[scores] both reach the new table, so by;name shares a key with
            // by;index and is dropped. table[default] reaches the first table, and a bare table
            // writes to every table.
            Run(Block("AddElement", Db("set[main],table[1],row"), Server(parameter: "a;u;c;i;by;index")),
                Block("AddElement", Db("set[main],table[scores],row"), Server(parameter: "a;u;c;i;by;name")),
                Block("AddElement", Db("set[main],table[default],row"), Server(parameter: "a;u;c;i;by;default")),
                Block("AddElement", Db("set[main],table,row"), Server(parameter: "a;u;c;i;to;all")));
            Assert.Equal("a;u;c;i;by;default;a;u;c;i;to;all", Read("set[main],table[first],row"));
            Assert.Equal("a;u;c;i;by;index;a;u;c;i;to;all", Read("set[main],table[scores],row"));

            // Once scores is removed, index 1 no longer exists: the action read returns
            // "keynotfound", while the set's own string accessor returns an empty string.
            Run(Block("RemoveElement", Db("set[main],table[scores]")));
            Assert.Equal("first", Read("set[main],table"));
            Assert.Equal("keynotfound", Read("set[main],table[1],row"));
            Assert.Equal("", db.Set[0].GetDataSetString(new ParameterProfile("table[1]")));
        }

        [Fact]
        public void D2_RowRemovalRelayedToAllTablesKeepsTheTablesAndClearsTheEmptyOnes()
        {
            DataBase("DB", Set("main", Table("t0", "a;u;c;i;x;1"), Table("t1", "a;u;c;i;x;2"), Table("t2", "a;u;c;i;x;3", "a;u;c;i;y;4")));

            // The row removal is relayed to every table and deletes each x row. clearemptytables
            // then drops t0 and t1, which are left empty, while t2 keeps its y row.
            Run(Block("RemoveElement", Db("set[main],table,row[;;;;x],clearemptytables")));

            Assert.Equal("t2", Read("set[main],table"));
            Assert.Equal("a;u;c;i;y;4", Read("set[main],table[t2],row"));
        }

        [Fact]
        public void D2_ARowRemovalThatMissesSomeTablesNeverDeletesTables()
        {
            DataBase("DB", Set("main", Table("t0", "a;u;c;i;x;1"), Table("people", "a;u;c;i;y;2")));

            // Without clearemptytables, t0 is emptied but kept. A removal whose key people lacks
            // leaves that table unchanged.
            Run(Block("RemoveElement", Db("set[main],table,row[;;;;x]")),
                Block("RemoveElement", Db("set[main],table[people],row[;;;;nobody]")));

            Assert.Equal("t0;people", Read("set[main],table"));
            Assert.Equal(new[] { "", "a;u;c;i;y;2" }, new[] { Read("set[main],table[t0],row"), Read("set[main],table[people],row") });
        }

        [Fact]
        public void D2_TablesArePastedFromAnotherDatabaseMergingByName()
        {
            DataBase("DB", Set("main", Table("people", "a;u;c;i;name;Ann")));
            Host.BuildScene(() => Add<VODataBase>(new GameObject("Other"), "{\"set\":[" +
                Set("src", Table("people", "a;u;c;i;age;30"), Table("pets", "a;u;c;i;dog;Rex")) + "]}"));

            // pastedatatable copies the single pets table from the other database into main.
            Run(Block("Activate", Db("set[main],pastedatatable"), Server("VODataBase", "Other", "set[src],table[pets]")));
            Assert.Equal("people;pets", Read("set[main],table"));

            // pastealltables takes the other set's JSON. people is merged by name, so the age row
            // is appended after Ann. pets already exists, so the count stays at two.
            Run(Block("Activate", Db("set[main],pastealltables"), Server("VODataBase", "Other", "set[src],tojson")));
            Assert.Equal("a;u;c;i;name;Ann;a;u;c;i;age;30", Read("set[main],table[people],row"));
            Assert.Equal("2", Read("set[main],table,count"));

            // Clearing a set empties its tables but keeps the set, while clearing the database
            // removes every set.
            Run(Block("Activate", Db("set[main],clear")));
            Assert.Equal(new[] { "1", "0" }, new[] { Read("set,count"), Read("set[main],table,count") });

            Run(Block("Activate", Db("clear")));
            Assert.Equal("0", Read("set,count"));
        }

        [Fact]
        public void D3_SetsAreAddedPastedFilledAndRemoved()
        {
            DataBase("DB", Set("main"));
            Host.BuildScene(() => Add<VODataBase>(new GameObject("Other"), "{\"set\":[" + Set("extra", Table("t", "a;u;c;i;k;v")) + "," + Set("more") + "]}"));

            // AddElement adds the set added and pastedataset copies extra. pasterowsequence splits
            // the flat string into six-field rows and creates the set filled and its table rows,
            // since neither exists yet, which gives four sets.
            Run(Block("AddElement", Db("set"), Server(parameter: "added")),
                Block("Activate", Db("pastedataset"), Server("VODataBase", "Other", "set[extra]")),
                Block("Activate", Db("pasterowsequence,set[filled],table[rows]"), Server(parameter: "a;u;c;i;one;1;a;u;c;i;two;2")));
            Assert.Equal("4", Read("set,count"));
            Assert.Equal("a;u;c;i;k;v", Read("set[extra],table[t],row"));
            Assert.Equal("a;u;c;i;one;1;a;u;c;i;two;2", Read("set[filled],table[rows],row"));
            Assert.Equal("main;added;extra;filled", Read("tostring,set,basename"));

            // pastedatabase merges Other's sets by name: extra is not duplicated and more is
            // appended. Removing added then leaves main;extra;filled;more.
            Run(Block("Activate", Db("pastedatabase"), Server("VODataBase", "Other")),
                Block("RemoveElement", Db("set"), Server(parameter: "added")));
            Assert.Equal("main;extra;filled;more", Read("tostring,set,basename"));
        }

        [Fact]
        public void D3_IterationVisitsEachSetAndTableThenSendsItsEnd()
        {
            DataBase("DB", Set("s0", Table("t0"), Table("t1")), Set("s1"));
            Host.BuildScene(() => Add<VOActionNode>(new GameObject("Loop"), Nodes(
                List("set", Block("SetParameter", Server("VOActionNode", "Loop", "variable[visited]"), Db("variable[currentset]"))),
                List("table", Block("SetParameter", Server("VOActionNode", "Loop", "variable[visited]"), Db("variable[currenttable]"))))));
            string loop0 = Server("VOActionNode", "Loop", "node[0]"), loop1 = Server("VOActionNode", "Loop", "node[1]");
            string visited() => Get(ObjectType.VOActionNode, "Loop", "variable[visited]");

            // Each iteration step runs loop0, which copies currentset into visited. Progress is
            // the current index over the set count, so 0 then 1 of 2 gives 0.5. Stepping past the
            // last set sends iteratesetlist success.
            Run(Block("Activate", Db("iteratesetlist"), loop0));
            Assert.Equal(new[] { "0", "0" }, new[] { visited(), Read("iterationprogress") });
            Run(Block("Activate", Db("iteratenextset"), loop0));
            Assert.Equal(new[] { "1", "0.5" }, new[] { visited(), Read("iterationprogress") });
            Assert.False(Sent("iteratesetlist", "success"));
            Run(Block("Activate", Db("iteratenextset"), loop0));
            Assert.True(Sent("iteratesetlist", "success"));

            // Table iteration runs the same way over the two tables of s0, and sends
            // iteratetablelist success once it steps past t1.
            Run(Block("Activate", Db("iteratetablelist,set[s0]"), loop1));
            Assert.Equal("0", visited());
            Run(Block("Activate", Db("iteratenexttable"), loop1));
            Assert.Equal("1", visited());
            Assert.False(Sent("iteratetablelist", "success"));
            Run(Block("Activate", Db("iteratenexttable"), loop1));
            Assert.True(Sent("iteratetablelist", "success"));
        }

        [Fact]
        public void D3_TheDatabaseIsSavedAndReadBack()
        {
            DataBase("DB", Set("main", Table("t", "a;u;c;i;k;v")));

            // The database is written to a file, then cleared to zero sets, and the read restores
            // the row.
            Run(Block("Activate", Db("writefile"), Server(parameter: "db.json")),
                Block("Activate", Db("clear")));
            Assert.Equal("0", Read("set,count"));

            Run(Block("Activate", Db("readfile"), Server(parameter: "db.json")));
            Assert.Equal("a;u;c;i;k;v", Read("set[main],table[t],row"));
        }

        static string Strings(string parameter) => Server("VOStringTable", "Strings", parameter);
        static string ReadStrings(string parameter) => Get(ObjectType.VOStringTable, "Strings", parameter);

        [Fact]
        public void D4_StringTablesAreFilledSetReadAndRemoved()
        {
            // Each row names its string table in the fourth field and carries name/value pairs
            // after list. colors holds red=1 and green=2, and sizes holds s=10.
            DataBase("DB", Set("main", Table("t", "a;u;c;colors;list;red;1;green;2", "a;u;c;sizes;list;s;10")));
            Host.BuildScene(() => Add<VOStringTable>(new GameObject("Strings")));

            // Db("") addresses the whole database. pastevaluesequence then adds blue=3 to colors,
            // which makes three values.
            Run(Block("Activate", Strings("pastedatabase"), Db("")),
                Block("Activate", Strings("pastevaluesequence,table[colors]"), Server(parameter: "blue;3")));
            Assert.Equal(new[] { "0", "1", "3", "1" },
                new[] { ReadStrings("indexof[colors]"), ReadStrings("indexof[sizes]"), ReadStrings("table[colors],value,count"), ReadStrings("table[colors],value[red]") });

            DataBase("More", Set("x", Table("y", "a;u;c;sizes;list;l;30")));
            // Pasting a single row merges into the existing sizes table, adding l=30 and raising
            // its count to 2.
            Run(Block("Activate", Strings("pastedatabase"), Server("VODataBase", "More", "set[x],table[y],row[0]")));
            Assert.Equal(new[] { "30", "2" }, new[] { ReadStrings("table[sizes],value[l]"), ReadStrings("table[sizes],value,count") });

            // table[default] reaches colors, the first table, which is where green=8 and pink=4
            // land. AddElement on table adds shapes at index 2.
            Run(Block("SetParameter", Strings("table[colors],value[red]"), Server(parameter: "9")),
                Block("SetParameter", Strings("table[default],value[green]"), Server(parameter: "8")),
                Block("AddElement", Strings("table[sizes]"), Server(parameter: "m;20")),
                Block("AddElement", Strings("table[default]"), Server(parameter: "pink;4")),
                Block("AddElement", Strings("table"), Server(parameter: "shapes")));
            Assert.Equal(new[] { "9", "8", "20", "4", "2" },
                new[] { ReadStrings("table[colors],value[red]"), ReadStrings("table[colors],value[green]"), ReadStrings("table[sizes],value[m]"),
                    ReadStrings("table[colors],value[pink]"), ReadStrings("indexof[shapes]") });

            Run(Block("RemoveElement", Strings("table[colors],value[red]")));
            Assert.Equal(new[] { "3", "keynotfound" }, new[] { ReadStrings("table[colors],value[blue]"), ReadStrings("table[colors],value[red]") });

            // Removing sizes by index and then colors by name moves shapes to index 0, and the
            // removed names report -1.
            Run(Block("RemoveElement", Strings("table[1]")), Block("RemoveElement", Strings("table[colors]")));
            Assert.Equal(new[] { "-1", "-1", "0" }, new[] { ReadStrings("indexof[colors]"), ReadStrings("indexof[sizes]"), ReadStrings("indexof[shapes]") });

            Run(Block("SetParameter", Strings("componentstate"), Server(parameter: "Disabled")));
            Assert.Equal("Disabled", ReadStrings("componentstate"));
            // Once the string table is disabled, a StructuredStringList created for shapes gets
            // "keynotfound", even though shapes was still listed.
            Assert.Equal("keynotfound", StructuredStringList.Create("shapes").GetParameter());
        }

        [Fact]
        public void D5_ServerTableServesRelaysAndForgetsRegisteredServers()
        {
            GameObject hero = null;
            Host.BuildScene(() =>
            {
                hero = Add<VOActionNode>(new GameObject("Hero"), Nodes()).gameObject;
                Add<VOServerTable>(new GameObject("Servers"));
            });
            string servers(string p) => Server("VOServerTable", "Servers", p);
            string read(string p) => Get(ObjectType.VOServerTable, "Servers", p);

            // Registers Hero's hp variable and the Hero GameObject as fields. Setting
            // componentstate through value reaches Hero and disables it.
            Run(Block("AddElement", servers("value,field[hp]"), Server("VOActionNode", "Hero", "variable[hp]")),
                Block("AddElement", servers("value,field[body]"), Server("GameObject", "Hero")),
                Block("SetParameter", servers("value,componentstate"), Server(parameter: "Disabled")));
            Assert.Equal("Disabled", Get(ObjectType.VOActionNode, "Hero", "componentstate"));

            Run(Block("SetParameter", Server("VOActionNode", "Hero", "variable[hp]"), Server(parameter: "10")));
            // The table reads through its registered servers, so later changes to hp show up.
            // value lists field/value pairs, with the GameObject given by its name.
            Assert.Equal(new[] { "10", "10", "hp;10;body;Hero" }, new[] { read("value[hp]"), read("relayto[hp]"), read("value") });
            Run(Block("SetParameter", Server("VOActionNode", "Hero", "variable[hp]"), Server(parameter: "7")));
            Assert.Equal("7", read("value[hp]"));
            Assert.Same(hero, GetObject(ObjectType.VOServerTable, "Servers", "value[body]"));

            DataBase("DB", Set("main", Table("t", "a;u;c;i;score;1")));
            // Registers a database row value as score, then writes 55 through relayto with an
            // extra path. hp is left at 7.
            Run(Block("AddElement", servers("value,field[score]"), Db("set[main],table[t],row[0],infval")),
                Block("SetParameter", servers("relayto[score],set[main],table[t],row[0],infval"), Server(parameter: "55")));
            Assert.Equal(new[] { "55", "7" }, new[] { read("value[score]"), read("value[hp]") });

            // Removing value[hp] forgets one field, and removing value forgets them all, so the
            // listing becomes an empty string.
            Run(Block("RemoveElement", servers("value[hp]")));
            Assert.Equal("body;Hero;score;55", read("value"));
            Run(Block("RemoveElement", servers("value")));
            Assert.Equal("", read("value"));
        }

        [Fact]
        public void D6_PlayerPrefsAreSetReadDeletedAndKeptForTheNextRun()
        {
            Host.BuildScene(() => Add<VOPlayerPrefs>(new GameObject("Prefs")));
            string prefs(string p) => Server("VOPlayerPrefs", "Prefs", p);

            Run(Block("SetParameter", prefs("key[volume]"), Server(parameter: "7")),
                Block("SetParameter", prefs("key[speed]"), Server(parameter: "2")));

            // The scene is reset and rebuilt, and volume is still there, so prefs outlive the
            // rebuild. An unknown key reads "keynotfound".
            Host.Reset();
            Host.BuildScene(() => Add<VOPlayerPrefs>(new GameObject("Prefs")));
            Assert.Equal("7", Get(ObjectType.VOPlayerPrefs, "Prefs", "key[volume]"));
            Assert.Equal("keynotfound", Get(ObjectType.VOPlayerPrefs, "Prefs", "key[missing]"));

            // Removing key with a name deletes only that key, and allkeys deletes the rest.
            Run(Block("RemoveElement", prefs("key"), Server(parameter: "volume")));
            Assert.Equal(new[] { "keynotfound", "2" }, new[] { Get(ObjectType.VOPlayerPrefs, "Prefs", "key[volume]"), Get(ObjectType.VOPlayerPrefs, "Prefs", "key[speed]") });
            Run(Block("RemoveElement", prefs("allkeys")));
            Assert.Equal("keynotfound", Get(ObjectType.VOPlayerPrefs, "Prefs", "key[speed]"));
        }
    }
}
