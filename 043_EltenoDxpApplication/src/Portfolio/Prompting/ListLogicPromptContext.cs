/*
 * Gives a list-logic prompt its ListLogic model and a portfolio root, plus service lookup from
 * PromptModelBase; model and portfolio are stored without null checks.
 */
using System;
using Elteno.Dxp.Application.Portfolio.Model;

namespace Elteno.Dxp.Application.Portfolio.Prompting
{
	internal class ListLogicPromptContext : PromptModelBase
	{
		private readonly ListLogic model;
		private readonly PortfolioRoot portfolio;

		public ListLogicPromptContext( IServiceProvider serviceProvider, ListLogic model, PortfolioRoot portfolio )
			: base( serviceProvider )
		{
			this.model = model;
			this.portfolio = portfolio;
		}

		public ListLogic Model
		{
			get { return model; }
		}

		public PortfolioRoot Portfolio
		{
			get { return portfolio; }
		}
	}
}
