/*
 * A tutorial starts and reports its end through the given callback.
 */
using System;

namespace Assets.Scripts.Tutorial
{
    interface ITutorial
    {
        void Start(Action endCallback);
    }
}
