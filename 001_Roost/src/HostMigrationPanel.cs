/*
 * An empty Panel subclass; all of its behavior comes from the Panel base.
 */
using UnityEngine;

public class HostMigrationPanel : Panel
{
}
