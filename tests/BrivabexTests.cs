/*
 * Checks two BRIVABEX settings models. A grid column layout written through SerializeUtils reads
 * back with every field intact. The speech speed setting clamps values outside minus ten to ten.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using BRIVABEX.Models;
using BRIVABEX.Models.Settings;
using Core.Proxy;
using Xunit;

namespace Tests
{
    public class BrivabexTests
    {
        [Fact]
        public void SavedColumnLayoutLoadsBack()
        {
            // ColumnManager saves a grid's layout this way and reads it back when the grid loads.
            var model = new ColumnSettingModel();
            model.Setting["grid.test"] = new List<Column>
            {
                new Column { Header = "Name", Path = "NAME", DisplayIndex = 1, ActualWidth = 120d, IsSelected = true }
            };
            // The path is worked out before saving so that the finally block can delete the file
            // even when an assertion fails.
            string file = FileOf(typeof(ColumnSettingModel));
            try
            {
                SerializeUtils.Serialize(model);
                var loaded = SerializeUtils.Deserialize<ColumnSettingModel>();

                var column = Assert.Single(loaded.Setting["grid.test"]);
                Assert.Equal("Name", column.Header);
                Assert.Equal("NAME", column.Path);
                Assert.Equal(1, column.DisplayIndex);
                Assert.Equal(120d, column.ActualWidth);
                Assert.True(column.IsSelected);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void SpeechSpeedIsKeptBetweenMinusTenAndTen()
        {
            // The two values fall outside the range on opposite sides, so both ends of the clamp
            // are checked: 15 reads back as 10 and -12 as -10.
            var setting = new SpeechSettingModel { Speed = 15 };
            Assert.Equal(10, setting.Speed);
            setting.Speed = -12;
            Assert.Equal(-10, setting.Speed);
        }

        // SerializeUtils names its file by the MD5 of the type's full name, in the working folder.
        private static string FileOf(System.Type type)
        {
            // Encoding.Default and lowercase two-digit hex per byte have to match the way
            // SerializeUtils builds the name, or the delete in the test misses the file.
            var hash = MD5.HashData(Encoding.Default.GetBytes(type.FullName));
            var builder = new StringBuilder();
            foreach (var b in hash) builder.Append(b.ToString("x2"));
            return builder.ToString();
        }
    }
}
