#!/bin/sh
# Stand-in for the rabbitmq_delayed_message_exchange plugin (not packaged): registers "x-delayed-message" as the direct exchange type; routing is real, x-delay is not honoured.
rabbitmqctl eval 'rabbit_registry:register(exchange, <<"x-delayed-message">>, rabbit_exchange_type_direct).'
