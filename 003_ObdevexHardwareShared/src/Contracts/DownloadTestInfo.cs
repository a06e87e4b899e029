/*
 * Holds a test's ear, file name and date, plus a bindable Selected flag.
 */
using System;
using ObdeVex.Domain;
using Prism.Mvvm;

namespace Obdevex.Hardware.Shared.Contracts
{
  public class DownloadTestInfo : BindableBase
  {
    private bool selected;

    public Ear Ear { get; set; }

    public string Filename { get; set; }

    public bool Selected
    {
      get => selected;
      // SetProperty raises PropertyChanged only when the value actually changes.
      set => SetProperty( ref selected, value );
    }

    public DateTime TestDate { get; set; }
  }
}
