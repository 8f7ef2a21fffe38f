// Stand-in for Lethal Company's own classes: just what BelsaTro reads of an enemy.
using UnityEngine;

public class EnemyAI : MonoBehaviour
{
    public EnemyType enemyType;
}

public class EnemyType
{
    public string enemyName;
}
