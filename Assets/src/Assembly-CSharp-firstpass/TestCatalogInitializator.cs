/*
 * MonoBehaviour that, on Start, builds a CatalogObject from the serialized access keys and waits
 * for its Initialize coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Скрипт для инициализации каталогов из редактора
/// </summary>
public class TestCatalogInitializator : UnityEngine.MonoBehaviour
{
    [SerializeField]
    private string[] accesKeys;

    private CatalogObject catObj;

    private IEnumerator Start()
    {
        // The player stops updating while the application is unfocused.
        Application.runInBackground = false;

        catObj = new CatalogObject(accesKeys,
                                   "https://catalog.example/api/v2.1",
                                   "ru", "", null);

        yield return catObj.Initialize(null, true);
    }
}
