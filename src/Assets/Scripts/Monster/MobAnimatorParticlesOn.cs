using UnityEngine;

public class MobAnimatorParticlesOn: MobAnimatorParticles
{//Нужно в том случае, когда в аниматоре надо чтоб партиклы врубались и больше никогда не переключались.
    /// <summary>
    /// Stop is ignored, so once started the particles keep running.
    /// </summary>
    public override void Stop(MobAnimator parent, Attackable target)
    {
        //Do nothing.
    }
}
