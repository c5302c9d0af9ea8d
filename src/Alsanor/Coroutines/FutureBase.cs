using System;
using System.Collections;
using System.Collections.Generic;

namespace Alsanor.Coroutines
{
	public static class Future
	{
		/// <summary>
		/// When set, operations run ahead synchronously as far as they can instead of one step per
		/// frame.
		/// </summary>
		public static bool UseProbing = false;
	}

	/// <summary>
	/// Steps an enumerator until it ends; its last value becomes the Result. An exception goes to
	/// the error handler when there is one, and a cancelled token stops the future.
	/// </summary>
	public abstract class Future<T> : IEnumerator
	{
		protected object _runner;
		protected object _coroutine;
		protected IEnumerator<T> _enumerator;
		protected T _result;
		private readonly Action<Exception> _errorHandler;
		private readonly ICancellationToken _cancellationToken;

		protected Future(IEnumerator<T> enumerator, Action<Exception> errorHandler, ICancellationToken cancellationToken)
		{
			_enumerator = enumerator;
			_errorHandler = errorHandler;
			_cancellationToken = cancellationToken;
		}

		public T Result { get; protected set; }

		public bool IsCompleted { get; private set; }

		public bool IsCancelled { get; protected set; }

		public object Current
		{
			get { return _enumerator == null ? null : _enumerator.Current; }
		}

		public abstract Future<T> Start(object taskRunner);

		public abstract void Cancel();

		public abstract int GetFrame();

		public bool MoveNext()
		{
			if (_enumerator == null)
			{
				return false;
			}
			if (_cancellationToken != null && _cancellationToken.IsCancellationRequested)
			{
				Cancel();
				return false;
			}
			try
			{
				if (_enumerator.MoveNext())
				{
					_result = _enumerator.Current;
					return true;
				}
			}
			catch (Exception e)
			{
				if (_errorHandler == null)
				{
					throw;
				}
				Cleanup();
				_errorHandler(e);
				return false;
			}
			Result = _result;
			Done();
			return false;
		}

		public void Reset()
		{
			throw new NotSupportedException();
		}

		protected void Done()
		{
			IsCompleted = true;
			Cleanup();
		}

		protected void Cleanup()
		{
			_enumerator = null;
			_coroutine = null;
			_runner = null;
		}
	}
}
