/*
 * Checks how a Track interpolates between two keys, and what it returns outside its keys and after
 * a deletion.
 */
using Xunit;

namespace Lorvetro.Tests
{
    public class TrackTests
    {
        static Track TwoKeys(Key.KeyType type)
        {
            Track t = new Track("cam");
            t.sync_set_key(new Key(20, 10f, Key.KeyType.KEY_STEP));
            // This key goes in after the later one, so the tests also cover keys added out of row
            // order.
            t.sync_set_key(new Key(10, 2f, type));
            return t;
        }

        [Theory]
        [InlineData(Key.KeyType.KEY_STEP, 2f)]
        [InlineData(Key.KeyType.KEY_LINEAR, 4f)]
        [InlineData(Key.KeyType.KEY_SMOOTH, 3.25f)]
        [InlineData(Key.KeyType.KEY_RAMP, 2.5f)]
        public void ValueBetweenKeysFollowsTheKeyType(Key.KeyType type, float expected)
        {
            Assert.Equal(expected, TwoKeys(type).sync_get_val(12.5), 4);
        }

        [Fact]
        public void FirstValueHoldsBeforeAndLastAfterAndADeletedKeyIsGone()
        {
            Track t = TwoKeys(Key.KeyType.KEY_LINEAR);
            Assert.Equal(2f, t.sync_get_val(3));
            Assert.Equal(10f, t.sync_get_val(25));

            t.sync_del_key(20);
            Assert.Equal(1, t.num_keys);
            Assert.Equal(2f, t.sync_get_val(25));
        }
    }
}
