/*
 * Shared list through which ParticleMovement instances find and push one another.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticalContenter : MonoBehaviour
{
    public List<ParticleMovement> particleMovementList = new List<ParticleMovement>();
}
