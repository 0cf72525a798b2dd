/*
 * Checks the import-manager dashboard's status rules. It covers how a source's import, consume and
 * handoff timestamps give its Status, how a target date reduces its sources to the worst status,
 * and how an instance database level fills its MonthDetails table and lists sources complete for
 * over a year. Because those types are internal, New builds every object by type name, Get reads
 * properties and Call invokes methods, all through reflection. Detail and TargetDate build the
 * fixtures, with times given as hour offsets from the fixed T0.
 */
using BrideBex.ImportManagerDashboard;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Xunit;

namespace BrideBex.Tests
{
    // The dashboard's types are internal, so they are reached by reflection.
    public class ImportManagerDashboardTests
    {
        /// <summary>
        /// Status is public and lives in the same assembly, so it anchors the lookup of the
        /// internal types.
        /// </summary>
        static readonly Assembly App = typeof(Status).Assembly;

        static Type TypeOf(string name)
        {
            // The true argument makes a misspelt type name throw at once instead of returning
            // null.
            return App.GetType("BrideBex.ImportManagerDashboard." + name, true);
        }

        static object New(string name, params object[] args)
        {
            // Activator picks the constructor whose parameters fit the given arguments by position
            // and type.
            return Activator.CreateInstance(TypeOf(name), args);
        }

        static object Get(object target, string property)
        {
            return target.GetType().GetProperty(property).GetValue(target);
        }

        static object Call(object target, string method, params object[] args)
        {
            try
            {
                // Looking the method up by name alone means an overloaded method would throw
                // AmbiguousMatchException here.
                return target.GetType().GetMethod(method).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrowing the inner exception lets callers see the method's own exception type
                // instead of the reflection wrapper, though its stack trace restarts here.
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// A fixed origin keeps the timestamp fixtures independent of the day the tests run.
        /// </summary>
        static readonly DateTime T0 = new DateTime(2020, 1, 1);

        // Timestamps are given as hours after T0.
        static object Detail(int? import, int? consume, int? handoff, int? queued = null, string importError = null, string consumeError = null, string handoffError = null)
        {
            // A null offset gives a null timestamp, so a stage can be left without a time.
            Func<int?, DateTime?> at = h => h.HasValue ? T0.AddHours(h.Value) : (DateTime?)null;
            // After the two name strings come the import, consume and handoff times, then the
            // queued time, then one error text per stage.
            return New("SourceSystemDetail", "North", "DB1", at(import), at(consume), at(handoff), at(queued), importError, consumeError, handoffError);
        }

        static object TargetDate(DateTime date, params object[] details)
        {
            object level = New("TargetDateLevel", date, "Epic");
            // SourceSystemDetails is read as an IList the constructor already made, and the
            // sources are appended to it in place.
            IList list = (IList)Get(level, "SourceSystemDetails");
            foreach (object d in details) { list.Add(d); }
            return level;
        }

        [Fact]
        public void SourceSystemStatusFollowsItsLatestStage()
        {
            // No import time gives AwaitingImport even when the later stages have times.
            Assert.Equal(Status.AwaitingImport, Get(Detail(null, 2, 3), "CurrentStatus"));
            Assert.Equal(Status.ImportError, Get(Detail(1, null, null, importError: "bad file"), "CurrentStatus"));
            Assert.Equal(Status.AwaitingConsume, Get(Detail(1, null, null), "CurrentStatus"));
            // An import (hour 3) newer than the consume (hour 2) sends the source back to
            // AwaitingConsume, even though a handoff exists.
            Assert.Equal(Status.AwaitingConsume, Get(Detail(3, 2, 4), "CurrentStatus"));
            Assert.Equal(Status.AwaitingHandoff, Get(Detail(1, 2, null), "CurrentStatus"));
            // A queued time (hour 3) later than the handoff (hour 1) gives QueuedForHandoff.
            Assert.Equal(Status.QueuedForHandoff, Get(Detail(1, 2, 1, queued: 3), "CurrentStatus"));
            Assert.Equal(Status.ConsumeError, Get(Detail(1, 2, null, consumeError: "bad row"), "CurrentStatus"));
            Assert.Equal(Status.Complete, Get(Detail(1, 2, 3), "CurrentStatus"));
            // An error on a stage outranks otherwise complete timestamps.
            Assert.Equal(Status.HandoffError, Get(Detail(1, 2, 3, handoffError: "timeout"), "CurrentStatus"));
            // Equal timestamps match no rule.
            Assert.Null(Get(Detail(1, 1, 3), "CurrentStatus"));
        }

        [Fact]
        public void TargetDateReportsTheWorstStatusOfItsSources()
        {
            // A target date with no sources counts as AwaitingImport.
            Assert.Equal(Status.AwaitingImport, Get(TargetDate(T0), "WorstStatus"));
            // With Complete, AwaitingConsume and AwaitingHandoff present, the earliest unfinished
            // stage, AwaitingConsume, is reported.
            Assert.Equal(Status.AwaitingConsume, Get(TargetDate(T0, Detail(1, 2, 3), Detail(3, 2, null), Detail(1, 2, null)), "WorstStatus"));
            // A source with no status is passed over unless no other has one.
            Assert.Equal(Status.Complete, Get(TargetDate(T0, Detail(1, 1, 3), Detail(1, 2, 3)), "WorstStatus"));
            // When no source has a status, the target date has none either.
            Assert.Null(Get(TargetDate(T0, Detail(1, 1, 3)), "WorstStatus"));
        }

        [Fact]
        public void UpdateStatusesWritesEachMonthAndListsSourcesCompleteForOverAYear()
        {
            object level = New("InstanceDatabaseLevel", "North", "DB1");
            DataTable months = (DataTable)Get(level, "MonthDetails");
            IDictionary targetDates = (IDictionary)Get(level, "TargetDateDetails");
            // Month columns are headed MM-yy; the current month's header comes from the run date,
            // so both fixed old months and today's month are covered.
            string current = DateTime.Today.ToString("MM-yy");
            DateTime currentMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            foreach (string header in new[] { "01-20", "02-20", current })
            {
                // The columns are typed Status, yet the asserts below read ints back.
                months.Columns.Add(new DataColumn(header, typeof(Status)));
            }
            Type collection = typeof(System.Collections.ObjectModel.ObservableCollection<>).MakeGenericType(TypeOf("TargetDateLevel"));
            Action<string, string, DateTime, object[]> add = (module, source, month, levels) =>
            {
                IList list = (IList)Activator.CreateInstance(collection);
                foreach (object l in levels) { list.Add(l); }
                // Target dates are keyed by a (module, source, first-of-month) tuple that matches
                // a row's first two cells plus a month.
                targetDates.Add(Tuple.Create(module, source, month), list);
            };

            // A row's first two cells are the module and source that the dictionary keys name.
            months.Rows.Add("Labs", "Epic");
            add("Labs", "Epic", T0, new[] { TargetDate(T0, Detail(1, 2, 3)) });
            // February pairs a complete date with an empty one; the empty date's AwaitingImport
            // and the Complete combine into CompleteAndAwaitingImport.
            add("Labs", "Epic", T0.AddMonths(1), new[] { TargetDate(T0.AddMonths(1), Detail(1, 2, 3)), TargetDate(T0.AddMonths(1).AddDays(1)) });
            // In the current month, the import error outweighs the complete source beside it.
            add("Labs", "Epic", currentMonth, new[] { TargetDate(currentMonth, Detail(1, 2, 3), Detail(1, null, null, importError: "bad file")) });
            months.Rows.Add("Billing", "Old");
            add("Billing", "Old", T0, new[] { TargetDate(T0, Detail(1, 2, 3)) });
            add("Billing", "Old", T0.AddMonths(1), new[] { TargetDate(T0.AddMonths(1), Detail(1, 2, 3)) });
            // Billing's current month holds only a source without a status, so its cell stays
            // empty, while its two older months are complete.
            add("Billing", "Old", currentMonth, new[] { TargetDate(currentMonth, Detail(1, 1, 3)) });

            Call(level, "UpdateStatuses");

            // The table stores each Status as its number.
            DataRow labs = months.Rows[0];
            Assert.Equal((int)Status.Complete, labs["01-20"]);
            Assert.Equal((int)Status.CompleteAndAwaitingImport, labs["02-20"]);
            Assert.Equal((int)Status.ImportError, labs[current]);
            // A month whose status is unknown is left empty, and does not stop the walk back to old months.
            Assert.Equal(DBNull.Value, months.Rows[1][current]);
            // Billing/Old qualifies because its old months are complete; Labs does not, since its
            // current month has an import error.
            List<Tuple<string, string>> old = (List<Tuple<string, string>>)Get(level, "OldSources");
            Assert.Equal(new[] { Tuple.Create("Billing", "Old") }, old);
        }
    }
}
