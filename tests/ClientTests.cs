/*
 * Checks Client's change notifications. IsFilled must turn false when any one of the six required
 * fields is cleared, and every change of it must be announced. Giving CityId a different value
 * must reset the dependent AreaId and DistrictId and announce both.
 */
using System;
using System.Collections.Generic;
using CardFileFormat;
using Xunit;

namespace ClientCard.Tests
{
    public class ClientTests
    {
        [Fact]
        public void IsFilledNeedsAllSixFieldsAndIsNotified()
        {
            // One clearing action per required field; each case uses a fresh client, so a filled
            // client differs only in that one field.
            var clears = new Action<Client>[]
            {
                c => c.Gender = null,
                c => c.SchoolId = 0,
                c => c.DirectedById = 0,
                c => c.CategoryIds = new List<int>(),
                c => c.FamilyTypeId = 0,
                c => c.DepAddressId = 0
            };
            foreach (Action<Client> clear in clears)
            {
                var client = new Client();
                var changes = new List<string>();
                client.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

                CardFiles.Fill(client);
                Assert.True(client.IsFilled);
                Assert.Contains("IsFilled", changes);

                changes.Clear();
                clear(client);
                Assert.False(client.IsFilled);
                Assert.Contains("IsFilled", changes);
            }
        }

        [Fact]
        public void NewCityResetsAreaAndDistrict()
        {
            var client = new Client { CityId = 1, AreaId = 2, DistrictId = 3 };
            var changes = new List<string>();
            client.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            // Setting the same city again keeps area and district, so the reset happens only on an
            // actual change.
            client.CityId = 1;
            Assert.Equal(2, client.AreaId);
            Assert.Equal(3, client.DistrictId);

            client.CityId = 4;
            Assert.Equal(0, client.AreaId);
            Assert.Equal(0, client.DistrictId);
            Assert.Contains("AreaId", changes);
            Assert.Contains("DistrictId", changes);
        }
    }
}
