/*
 * Tests BattleActionManager queueing. Each test gets a fresh manager from setup, enqueues
 * TestAction objects that touch grid locations, then completes them and checks the remaining count
 * and each action's state. The tests expect an action that shares a location with an earlier one
 * to depend on it and stay Queued until it completes. They also expect instant actions to finish
 * together with the action they overlap.
 */
using UnitTest;
using UnityEngine;

public class UnitTestBattleActionManager : TestCase {
    /// <summary>
    /// Replaced in every setup and nulled in shutdown, so no queue state carries over between
    /// tests.
    /// </summary>
    BattleActionManager m_action_manager;

    public UnitTestBattleActionManager() {
    }

    public override void setup() {
        m_action_manager = new BattleActionManager();
        m_action_manager.setup();
    }

    public override void shutdown() {
        m_action_manager.shutdown();
        m_action_manager = null;
    }

    [UnitTestMethod]
    public void test_queue() {
        Assert.isEqual(0, m_action_manager.NumActionsRemaining);

        // An empty location array means action_0 touches no cell, so nothing later can depend on
        // it.
        TestAction action_0 = new TestAction(m_action_manager, new IntVector2[0]);
        Assert.isFalse(action_0.IsActive);
        Assert.isEqual(BattleActionState.Default, action_0.State);

        m_action_manager.enqueue_event(action_0, true);
        Assert.isEqual(1, m_action_manager.NumActionsRemaining);
        Assert.isTrue(action_0.IsActive);
        Assert.isEqual(BattleActionState.Active, action_0.State);

        IntVector2 location = new IntVector2(0, 0);
        TestAction action_1 = new TestAction(m_action_manager, new IntVector2[] { location });
        m_action_manager.enqueue_event(action_1, true);
        Assert.isEqual(2, m_action_manager.NumActionsRemaining);
        Assert.isTrue(action_1.IsActive);
        Assert.isEqual(BattleActionState.Active, action_1.State);

        // action_2 shares (0,0) with action_1, so it is expected to wait on action_1 instead of
        // becoming Active.
        TestAction action_2 = new TestAction(m_action_manager, new IntVector2[] { location });
        m_action_manager.enqueue_event(action_2, true);
        Assert.isTrue(action_2.Dependencies.Contains(action_1));
        Assert.isEqual(3, m_action_manager.NumActionsRemaining);
        Assert.isFalse(action_2.IsActive);
        Assert.isEqual(BattleActionState.Queued, action_2.State);

        // The count drops from 3 to 2, but action_2 stays Queued because its dependency action_1
        // is still active.
        action_0.complete();
        Assert.isEqual(2, m_action_manager.NumActionsRemaining);
        Assert.isFalse(action_0.IsActive);
        Assert.isTrue(action_1.IsActive);
        Assert.isFalse(action_2.IsActive);
        Assert.isEqual(BattleActionState.Complete, action_0.State);
        Assert.isEqual(BattleActionState.Active, action_1.State);
        Assert.isEqual(BattleActionState.Queued, action_2.State);

        // Completing action_1 releases its dependent action_2, leaving one action.
        action_1.complete();
        Assert.isEqual(1, m_action_manager.NumActionsRemaining);
        Assert.isFalse(action_1.IsActive);
        Assert.isTrue(action_2.IsActive);
        Assert.isEqual(BattleActionState.Complete, action_1.State);
        Assert.isEqual(BattleActionState.Active, action_2.State);
    }

    [UnitTestMethod]
    public void test_instant_actions() {
        IntVector2 location_0 = new IntVector2(0, 0);
        IntVector2 location_1 = new IntVector2(0, 1);

        // action_1v0 covers both cells, and each instant action overlaps exactly one of them.
        TestAction action_1v0 = new TestAction(m_action_manager, new IntVector2[] { location_0, location_1 });
        TestAction action_parry_0 = new TestActionInstant(m_action_manager, new IntVector2[] { location_0 });
        TestAction action_parry_1 = new TestActionInstant(m_action_manager, new IntVector2[] { location_1 });

        m_action_manager.enqueue_event(action_1v0, true);
        m_action_manager.enqueue_event(action_parry_0, true);
        m_action_manager.enqueue_event(action_parry_1, true);
        Assert.isEqual(3, m_action_manager.NumActionsRemaining);

        // Completing this one action is expected to also end both instant actions, so the count
        // goes to 0 rather than 2.
        action_1v0.complete();
        Assert.isFalse(action_1v0.IsActive);
        Assert.isFalse(action_parry_0.IsActive);
        Assert.isFalse(action_parry_1.IsActive);
        
        Assert.isEqual(0, m_action_manager.NumActionsRemaining);
    }
}
