using UnityEngine;

public sealed class EnemyAnimationController : MonoBehaviour
{
    public Animator Animator = null;

    public void Run()
    {
        Animator.SetTrigger("Run");
    }

    public void Idle()
    {
        Animator.SetTrigger("Idle");
    }
}
