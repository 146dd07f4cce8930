/*
 * Tests the rules behind autocomplete filtering, multi-key sorting, grid reselection, metadata
 * caching and cached-row filtering. Each test builds its metadata and customers through Harness,
 * calls the component directly, and checks the outcome by customer code. Codes turns any result
 * back into an array of codes for comparison.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Caching;
using DataQueries;
using ListSorting;
using MetadataGrid;
using Sorting;
using ZENSANIA.Metadatas;
using ZENSANIA.Windows.UI.Controls;
using Xunit;

namespace Tests
{
    /// <summary>The rules that the jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Cast throws if rows holds anything other than Customer instances, so this helper fits
        /// only customer lists.
        /// </summary>
        static string[] Codes(object rows)
        {
            return ((IEnumerable)rows).Cast<Customer>().Select(c => c.Code).ToArray();
        }

        [Fact]
        public void TheInMemoryFilterMatchesTheStartOfAnyEnabledConditionUpToTop()
        {
            // Top = 2 caps how many matches come back.
            Guid id = Harness.Metadata(m => m.Top = 2);
            InputMetadata metadata = MetadataCache2.GetMetadata(id);
            List<Customer> rows = Harness.Customers("K1:Bay", "B2:kite", "B3:Oak", "K4:Elm").ToList();
            rows[2].City = "Kos";
            // Only the first two matches in list order are returned, so the later rows beginning
            // with K are cut even though they match.
            Assert.Equal(new[] { "K1", "B2" }, Codes(TextBoxAutoComplete.ResolveValue(id, metadata, rows, "K")));
            // "ite" sits inside "kite" but not at its start, so prefix matching finds nothing.
            Assert.Empty(Codes(TextBoxAutoComplete.ResolveValue(id, metadata, rows, "ite")));
            object notAList = new object();
            // Input that is not a list comes back as the same instance, unfiltered.
            Assert.Same(notAList, TextBoxAutoComplete.ResolveValue(id, metadata, notAList, "K"));
        }

        [Fact]
        public void TheComparerPutsNullsFirstAndUsesLaterKeysOnlyOnTies()
        {
            SortDescriptor byCode = new SortDescriptor { Name = "Code" };
            byCode.SetDescending(true);
            List<Customer> rows = Harness.Customers("A1:a", "A2:b", "A3:c", "A4:d").ToList();
            rows[1].City = null;
            rows[3].City = "Graz";
            // City ascending is the primary key. A2's null City sorts first. A1 and A3 tie on
            // City, so the descending Code key puts A3 before A1.
            rows.Sort(new PropertyComparer<Customer>(new List<SortDescriptor> { new SortDescriptor { Name = "City" }, byCode }));
            Assert.Equal(new[] { "A2", "A4", "A3", "A1" }, Codes(rows));
        }

        [Fact]
        public void TheGridReselectsTheCurrentItemElseTheFirstRowOnlyWithAutoSelect()
        {
            using (TestForm form = new TestForm(Harness.Metadata(), false))
            {
                form.Type("a");
                MetadataGridControl gridControl = form.GridControl;
                List<Customer> rows = Harness.Customers("A1:a", "A2:b", "A3:c").ToList();
                // A separate object with code A3 still selects row 2, and listItem becomes the
                // bound row itself, so matching is not by reference.
                gridControl.SetCurrentItem(Harness.Customers("A3:other")[0]);
                gridControl.BindItemsToGrid(rows);
                Assert.Equal(2, form.Grid.CurrentRow.Index);
                Assert.Same(rows[2], Harness.Get<object>(gridControl, "listItem"));

                gridControl.SetCurrentItem(null);
                // With no current item and auto-select off, row 0 becomes current but no item is
                // taken as selected.
                gridControl.SetAllowAutoSelect(false);
                gridControl.BindItemsToGrid(rows);
                Assert.Equal(0, form.Grid.CurrentRow.Index);
                Assert.Null(Harness.Get<object>(gridControl, "listItem"));
                gridControl.SetAllowAutoSelect(true);
                gridControl.BindItemsToGrid(rows);
                Assert.Same(rows[0], Harness.Get<object>(gridControl, "listItem"));
                // A value that is not a record is still kept and returned as the current item.
                gridControl.SelectItem("not a record");
                Assert.Equal("not a record", gridControl.GetCurrentItem());
            }
        }

        [Fact]
        public void AnEntryLivesForItsUpdateCycleAndAZeroCycleFetchesOnEveryLookup()
        {
            // One entry gets a 90-minute lifetime and the other a zero update cycle.
            Guid id = Harness.Metadata(m => m.UpdateCycle = 90), zero = Harness.Metadata(m => m.UpdateCycle = 0);
            Assert.Equal(10, MetadataCache2.GetMetadata(id).Top);
            Assert.Equal(TimeSpan.FromMinutes(90), MetadataCache.MetadataStore.GetInstance().GetCacheManager().Find(id).GetLifetime());
            // The republished Top of 4 stays hidden while the cached entry is still within its
            // lifetime.
            Harness.Republish(id, 4);
            Assert.Equal(10, MetadataCache2.GetMetadata(id).Top);

            Assert.Equal(10, MetadataCache2.GetMetadata(zero).Top);
            // With a zero cycle every lookup fetches again, so the new Top shows at once.
            Harness.Republish(zero, 4);
            Assert.Equal(4, MetadataCache2.GetMetadata(zero).Top);
        }

        [Fact]
        public void StoredConditionsFilterTheCachedRows()
        {
            Guid id = Harness.Metadata(m =>
            {
                m.UseCached = true;
                m.UpdateField = "Code";
                m.Filters.Add(new InputMetadata.FilterColumn { Name = "City" });
                m.Filters.Add(new InputMetadata.FilterColumn { Name = "Name" });
                // This enabled Code condition has an empty value, and all five rows still come
                // back before any values are stored.
                m.Filters.Add(new InputMetadata.FilterColumn { Name = "Code", Enable = true, Value = "" });
            });
            InputMetadataLoader loader = InputMetadataLoader.GetInstance();
            Assert.Equal(5, Codes(loader.GetCachedMetadataRows(id)).Length);
            // Storing City and Name values narrows the cached rows to one.
            MetadataCache2.GetInstance().StoreValues(id, new Dictionary<string, object> { { "City", "Oslo" }, { "Name", "Blue River Foods" } });
            Assert.Equal(new[] { "C004" }, Codes(loader.GetCachedMetadataRows(id)));
            Assert.Equal("C004", ((Customer)loader.LoadEntity(id, "C004")).Code);
            // LoadEntity returns null for a code that the stored conditions exclude.
            Assert.Null(loader.LoadEntity(id, "C001"));
        }
    }
}
