/*
 * Reaches four Primary view models entirely through reflection by name. The assembly is loaded
 * once, each object is created from its full type name, properties are set and read by name, and
 * handlers are found with GetMethod and invoked. A renamed property or method only fails when the
 * test runs: GetProperty or GetMethod returns null and the next call throws. Each test sets every
 * property its handler reads, because no constructor or field initializer has run.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The customer service windows' WPF-free rules (Primary's CS view models). Their constructors
    /// build DelegateCommand&lt;Window&gt; and read WPF resources, which cannot load here, so the
    /// view models are made without running them and the handlers are called as the bound
    /// commands call them.
    /// </summary>
    public class CsTests
    {
        /// <summary>
        /// Loaded once when the class is first used, then shared by every test for type lookups.
        /// </summary>
        private static readonly Assembly Primary = Assembly.Load("Primary");

        private static object Bare(string type)
        {
            // With true as its second argument, GetType throws on a misspelled type name instead
            // of returning null. GetUninitializedObject leaves every field at its default value.
            return RuntimeHelpers.GetUninitializedObject(Primary.GetType(type, true));
        }

        private static void Set(object vm, string property, object value)
        {
            vm.GetType().GetProperty(property).SetValue(vm, value);
        }

        private static object Get(object vm, string property)
        {
            return vm.GetType().GetProperty(property).GetValue(vm);
        }

        private static void Call(object vm, string method, params object[] args)
        {
            // Without binding flags, GetMethod finds only public methods, so a handler has to be
            // public to be called here. The args go straight to Invoke and must match the
            // handler's parameters.
            vm.GetType().GetMethod(method).Invoke(vm, args);
        }

        [Fact]
        public void AutoPickingListProposesFiftyOrdersForSingleAndSixteenForPolymerization()
        {
            var vm = Bare("Primary.ViewModels.CS.AutoGeneratePickingListViewModel");
            // Quantity is text. Loaded rewrites it from the current Type each time it runs, so
            // calling it twice shows both proposed values.
            Set(vm, "Type", "Single");
            Call(vm, "Loaded");
            Assert.Equal("50", Get(vm, "Quantity"));
            Set(vm, "Type", "Polymerization");
            Call(vm, "Loaded");
            Assert.Equal("16", Get(vm, "Quantity"));
        }

        [Fact]
        public void TotalOrderTrackNodeFilterMatchesNamesAndEmptyTextRestoresAll()
        {
            var vm = Bare("Primary.ViewModels.TotalOrderTrackViewModel");
            var trackType = Primary.GetType("Primary.Models.OrderTrack", true);
            // A List of the real OrderTrack type is built through MakeGenericType because that
            // type is only known once the assembly is loaded.
            var list = (IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(trackType));
            foreach (var name in new[] { "到达中转站", "派送中", "已签收" })
            {
                var track = System.Activator.CreateInstance(trackType);
                trackType.GetProperty("Name").SetValue(track, name);
                list.Add(track);
            }
            Set(vm, "SaveOrderTracks", list);

            // SelectOrderTrack takes the filter text as an argument; "派送" fits only the second
            // name, so one track is shown.
            Call(vm, "SelectOrderTrack", "派送");
            var shown = ((IEnumerable)Get(vm, "DataOrderTracks")).Cast<object>().ToList();
            Assert.Single(shown);
            Assert.Equal("派送中", trackType.GetProperty("Name").GetValue(shown[0]));

            Call(vm, "SelectOrderTrack", "");
            // Empty text puts back the very list held in SaveOrderTracks, not a copy, as
            // Assert.Same checks.
            Assert.Same(list, Get(vm, "DataOrderTracks"));
        }

        [Fact]
        public void OrderTrackFilterNarrowsTheSuggestionsByNameOrCode()
        {
            var vm = Bare("Primary.ViewModels.OrderTrackManagementViewModel");
            var tracks = new DataTable();
            tracks.Columns.Add("NAME");
            tracks.Columns.Add("CODE");
            tracks.Rows.Add("到达中转站", "ARRIVE");
            tracks.Rows.Add("派送中", "DELIVER");
            tracks.Rows.Add("已签收", "SIGNED");
            Set(vm, "SaveTrack", tracks);
            // SaveTrack and DataTrack start as the same table. After filtering, the full table
            // still has its three rows, so the filter puts a new table into DataTrack rather than
            // removing rows from the shared one.
            Set(vm, "DataTrack", tracks);

            Set(vm, "TrackName", "派送");
            Call(vm, "SelectTrack");
            var shown = ((DataTable)Get(vm, "DataTrack")).AsEnumerable().Select(r => r["NAME"]).ToList();
            Assert.Equal(new object[] { "派送中" }, shown);

            // SelectTrack reads TrackName from the property instead of taking an argument. "sign"
            // fits no NAME and matches the CODE SIGNED only when letter case is ignored, so the
            // filter looks at CODE as well as NAME and ignores case.
            Set(vm, "TrackName", "sign");
            Call(vm, "SelectTrack");
            shown = ((DataTable)Get(vm, "DataTrack")).AsEnumerable().Select(r => r["NAME"]).ToList();
            Assert.Equal(new object[] { "已签收" }, shown);
            Assert.Equal(3, tracks.Rows.Count);
        }

        [Fact]
        public void PreRecordDeleteLineRemovesOnlyTheTickedCargoLines()
        {
            var vm = Bare("Primary.ViewModels.PreRecordEditViewModel");
            var data = new DataTable();
            data.Columns.Add("NAME");
            // A column added without a type is a string column, so IsSelected holds the text
            // "True" or "False", and DeleteLine has to recognise ticked rows in that form.
            data.Columns.Add(new DataColumn("IsSelected") { DefaultValue = false });
            data.Rows.Add("shoes", true);
            data.Rows.Add("book", false);
            data.Rows.Add("cup", true);
            Set(vm, "Data", data);

            // The first and third rows are ticked; only "book" stays, so DeleteLine removes every
            // ticked row, not just the first one.
            Call(vm, "DeleteLine");

            var left = ((DataTable)Get(vm, "Data")).AsEnumerable().Select(r => r["NAME"]).ToList();
            Assert.Equal(new object[] { "book" }, left);
        }
    }
}
