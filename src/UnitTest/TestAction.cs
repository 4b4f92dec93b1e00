/*
 * Test doubles for the action manager, each reporting a fixed set of effected tiles. Their hooks
 * assert that the manager still holds them while they begin and complete. The instant variant
 * completes inside on_begin and then expects to be gone from the manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnitTest
{

    public class TestAction : BattleEventBase
    {
        public TestAction(BattleActionManager action_manager, params IntVector2[] effected_tiles)
            : base("Test")
        {
            m_action_manager = action_manager;
            m_effected_tiles = effected_tiles;
        }

        /// <summary>
        /// Overrides the base ID check, since the name constructor leaves ID at -1.
        /// </summary>
        public override bool IsValid
        {
            get { return true; }
        }

        public override IEnumerable<IntVector2> get_effected_tiles()
        {
            if (m_effected_tiles == null)
            {
                yield break;
            }

            for (int i = 0; i < m_effected_tiles.Length; ++i)
            {
                yield return m_effected_tiles[i];
            }
        }

        /// <summary>
        /// Not calling the base means begin() does not complete this action.
        /// </summary>
        protected override void on_begin()
        {
            Assert.isTrue(m_action_manager.is_queued(this));
        }

        protected override void on_complete()
        {
            Assert.isTrue(m_action_manager.is_queued(this));
        }

        protected BattleActionManager m_action_manager;
        protected IntVector2[] m_effected_tiles;
    }

    public class TestActionInstant : TestAction
    {
        public TestActionInstant(BattleActionManager action_manager, params IntVector2[] effected_tiles)
            : base(action_manager, effected_tiles)
        {
        }


        protected override void on_begin()
        {
            base.on_begin();

            // Runs on_complete, which still asserts it is queued, and then raises the complete
            // event.
            this.complete();

            Assert.isFalse(m_action_manager.is_queued(this));
        }
    }
}
