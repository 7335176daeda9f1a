/*
 * Lists the machines as item widgets and, once one is picked, lists its materials. Choices go back
 * through the callback passed to Show. Picking a machine reports it at once with its first
 * material. Picking a material reports it and closes the panel, even when canhide is false.
 */
using System;
using UnityEngine;

public class MachinePanel : MonoBehaviour
{
    public Transform machineRoot;
    public Transform materialRoot;

    public ItemWidget itemPrefab;

    private Machine machineInfo;
    private bool canhide;
    private Action<Machine, string> onselect;

    public void Show(bool canhide, Action<Machine, string> onselect)
    {
        this.canhide = canhide;
        this.onselect = onselect;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        if (canhide)
        {
            gameObject.SetActive(false);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        foreach (var m in ConfigureData.Instance.GetMachines())
        {
            ItemWidget widget = Instantiate<ItemWidget>(itemPrefab, machineRoot);
            widget.Show(m.nameid, "Machines/" + m.icon, () => { OnSelectMachine(m); });
        }
    }

    private void OnSelectMachine(Machine m)
    {
        machineInfo = m;
        // The machine needs at least one material here, because the first one is reported straight
        // away.
        if (onselect != null)
        {
            onselect(machineInfo, m.materials[0]);
        }

        // Destroy waits until the end of the frame, so the children stay in place and indexing up
        // to childCount still reaches each of them.
        for (int i = 0; i < materialRoot.childCount; i++)
        {
            Destroy(materialRoot.GetChild(i).gameObject);
        }
        foreach (var mat in m.materials)
        {
            var material = ConfigureData.Instance.GetMaterialTemperature(mat);
            ItemWidget widget = Instantiate<ItemWidget>(itemPrefab, materialRoot);
            widget.Show(material.m_Name, "Materials/" + material.m_Icon,
                () => { OnSelectMaterial(material.m_ID); });
        }

    }

    private void OnSelectMaterial(string mat)
    {
        if (onselect != null)
        {
            onselect(machineInfo, mat);
        }

        gameObject.SetActive(false);
    }
}
