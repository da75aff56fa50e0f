/*
 * Behavior tree action that flags a player GameObject as caught by security by setting
 * CaughtBySecurity on both its XPlayerAttack and XPlayerFailedAttack abilities. It fails only when
 * no player is supplied. A missing ability produces a warning and that flag is skipped, but the
 * task still succeeds.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using ProjectX.Abilities;
using Opsive.ThirdPersonController;

[TaskCategory("ProjectX/Security")]
[TaskDescription("Sets the CaughtBySecurity flag on the XPlayerAttack ability on the supplied GO.")]
public class MarkPlayerAsCaught : Action
{
    [RequiredField]
    public SharedGameObject playerGO;

    public override TaskStatus OnUpdate()
    {
        if (playerGO.Value == null)
        {
            UnityEngine.Debug.LogErrorFormat(gameObject, "MarkPlayerAsCaught::OnUpdate - {0} trying to mark player as \"caught\" but no player was supplied!", gameObject.name);
            return TaskStatus.Failure;
        }

        // Both abilities are looked up on every update, so abilities added to the player after the
        // tree started are still found.
        XPlayerAttack xpa = Utility.GetComponentForType<XPlayerAttack>(playerGO.Value);
        XPlayerFailedAttack xpfa = Utility.GetComponentForType<XPlayerFailedAttack>(playerGO.Value);

        if (xpa != null)
        {
            xpa.CaughtBySecurity = true;
        }
        else
        {
            UnityEngine.Debug.LogWarningFormat(gameObject, "MarkPlayerAsCaught::OnUpdate - {0} trying to mark {1} as \"caught\" but they have no XPlayerAttack ability!", gameObject.name, playerGO.Value.name);
        }

        if (xpfa != null)
        {
            xpfa.CaughtBySecurity = true;
        }
        else
        {
            UnityEngine.Debug.LogWarningFormat(gameObject, "MarkPlayerAsCaught::OnUpdate - {0} trying to mark {1} as \"caught\" but they have no XPlayerFailedAttack ability!", gameObject.name, playerGO.Value.name);
        }

        // Success is returned even when neither ability was found, so a tree branch is never
        // blocked by a partly equipped player.
        return TaskStatus.Success;
    }
}
