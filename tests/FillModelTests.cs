/*
 * Checks FillModel over the seed file. Fill progress and IsFilled follow the clients' fields, and
 * saving reports through ICallbacks whether clients were stored or finished. Removal reports the
 * removed index and is disabled once one client is left. RecordingCallbacks logs each callback as
 * a string, in call order, so tests compare whole sequences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CardFileFormat;
using ClientCard.ViewModels;
using Xunit;

namespace ClientCard.Tests
{
    public class FillModelTests : IDisposable
    {
        /// <summary>
        /// Записывает обратные вызовы модели представления
        /// </summary>
        private class RecordingCallbacks : ICallbacks
        {
            public readonly List<string> Calls = new List<string>();

            public void ClientsStored()
            {
                Calls.Add("Stored");
            }

            public void ClientsFinished()
            {
                Calls.Add("Finished");
            }

            public void ClientRemovedAtIndex(int index)
            {
                Calls.Add("RemovedAt" + index);
            }
        }

        private readonly CardFiles files = new CardFiles();
        private readonly RecordingCallbacks callbacks = new RecordingCallbacks();
        private readonly FillModel model;

        public FillModelTests()
        {
            model = new FillModel(files.LoadSeed());
            model.CallbacksTarget = callbacks;
        }

        public void Dispose()
        {
            files.Dispose();
        }

        [Fact]
        public void IsFilledAndFillProgressFollowClients()
        {
            var changes = new List<string>();
            model.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            CardFiles.Fill(model.Clients[0]);
            // One filled client of two gives 0.5, the filled share of all clients.
            Assert.Equal(0.5f, model.FillProgress);
            Assert.False(model.IsFilled);
            // Of the six field changes only the last alters anything, so IsFilled and then
            // FillProgress are each raised once.
            Assert.Equal(new[] { "IsFilled", "FillProgress" }, changes);

            CardFiles.Fill(model.Clients[1]);
            Assert.Equal(1f, model.FillProgress);
            Assert.True(model.IsFilled);
        }

        [Fact]
        public void SaveStoresPartlyFilledAndFinishesFilled()
        {
            // With nothing filled, Save only calls ClientsStored, and the (0_2) name stays the
            // same.
            model.SaveClients.Execute(model);
            Assert.Equal(new[] { "Stored" }, callbacks.Calls);
            Assert.Equal(new[] { CardFiles.SeedName }, files.Names());

            CardFiles.Fill(model.Clients[0]);
            CardFiles.Fill(model.Clients[1]);
            // After both are filled, Save also calls ClientsFinished and the file becomes
            // (2)#north.eclients.
            model.SaveClients.Execute(model);
            Assert.Equal(new[] { "Stored", "Finished" }, callbacks.Calls);
            Assert.Equal(new[] { "14_12_26_10_30_(2)#north.eclients" }, files.Names());
        }

        [Fact]
        public void RemoveClientRemovesItAndReportsItsIndex()
        {
            Client second = model.Clients[1];

            // The command takes the client itself; the callback gets its former index 1.
            model.RemoveClient.Execute(second);

            Assert.Equal(new[] { "RemovedAt1" }, callbacks.Calls);
            Assert.Equal(new[] { "A" }, model.Clients.Select(c => c.Code));
        }

        [Fact]
        public void RemovingTheLastButOneClientDisablesRemoval()
        {
            int raised = 0;
            model.RemoveClient.CanExecuteChanged += (s, e) => raised++;
            // Allowed with two clients; after one removal CanExecute is false and
            // CanExecuteChanged fires exactly once.
            Assert.True(model.RemoveClient.CanExecute(model.Clients[0]));

            model.RemoveClient.Execute(model.Clients[0]);

            Assert.Equal(1, raised);
            Assert.False(model.RemoveClient.CanExecute(model.Clients[0]));
        }
    }
}
