/*
 * Contracts for click detection with its target, and for an openable view.
 */
using UnityEngine;

public interface IGLClick
{
    bool isClick();
    GameObject GetClickTarget();
}

public interface IHomeSubView
{
    void Open();
}
